/*
 * Lists purchase requests in a table page, edits them through a flow form and submits them for
 * approval. OnInitPageAsync creates the OA service and then sets the table's query, form type and
 * columns. New, Edit, Delete, Submit and View hand rows to the table's helpers together with the
 * matching service call. Edit, Delete and Submit check the row's BizStatus string and show a
 * warning instead of acting. PurchaseForm lays out the item, quantity, amount, supplier and
 * attachment fields, and after the first render it stamps a new record with its number and
 * applicant.
 */
using Known;
using Known.Blazor;
using Known.Entities;
using Known.Extensions;
using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Services.OA;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RenvaNo.Pages.OA;

[Route("/oa/purchase")]
[Menu("OABG", "采购申请", "shopping", 26)]
public class PurchaseList : BaseTablePage<PurchaseRequest>
{
    private IOAService Service = default!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        // The service must be assigned before OnQuery is set, because binding the method group
        // reads this field.
        Service = await CreateServiceAsync<IOAService>();
        Table.EnableEdit = false;
        Table.FormType = typeof(PurchaseForm);
        Table.Form = new() { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryPurchasesAsync;

        Table.AddColumn(c => c.PurchaseNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.ItemName).Width(120);
        Table.AddColumn(c => c.PurchaseType).Width(70).Template((b, r) => b.Tag(r.PurchaseType));
        Table.AddColumn(c => c.Quantity).Width(60).Align("right");
        Table.AddColumn(c => c.Unit).Width(60);
        Table.AddColumn(c => c.EstimatedAmount).Width(90).Align("right");
        // Both the status text and its color come from LeaveStatus lookups keyed by the BizStatus
        // string.
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    [Action]
    public void New()
    {
        Table.NewForm(Service.SavePurchaseAsync, new PurchaseRequest());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // The check runs once, on the first render, so the new form opens at most once per page
        // instance.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void Edit(PurchaseRequest row)
    {
        // Only Draft and Fail rows may be edited; anything else, including null, gets the warning.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service.SavePurchaseAsync, row);
    }

    [Action]
    public void Delete(PurchaseRequest row)
    {
        // Only Verifing blocks deletion, so Draft, Fail and other statuses go on to
        // DeletePurchasesAsync.
        if (row.BizStatus == "Verifing")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeletePurchasesAsync, row);
    }

    [Action]
    public async Task Submit(PurchaseRequest row)
    {
        // This is the same Draft-or-Fail rule as Edit, applied before any confirmation is shown.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }
        // The submit call runs only after the user confirms. A valid result shows success and
        // refreshes the table so the row's new status appears; an invalid one shows the result's
        // message and leaves the table as it is.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var res = await Service.SubmitPurchaseAsync(row);
            if (res.IsValid)
            {
                UI.Success("提交成功");
                await Table.RefreshAsync();
            }
            else
            {
                UI.Error(res.Message);
            }
        });
    }

    [Action]
    public void View(PurchaseRequest row)
    {
        Table.ViewForm(row);
    }
}

class PurchaseForm : FlowFormBase<PurchaseRequest>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;
        Model.AddRow()
            .AddColumn(f => f.PurchaseNo, c => { c.ReadOnly = true; });
        Model.AddRow()
            .AddColumn(f => f.PurchaseType, c =>
            {
                c.Type = FieldType.Combo;
                // The combo's choices come from PurchaseType.GetCodes.
                c.Codes = PurchaseType.GetCodes();
            });
        Model.AddRow()
            .AddColumn(f => f.ItemName);
        Model.AddRow()
            .AddColumn(f => f.Quantity);
        Model.AddRow()
            .AddColumn(f => f.Unit);
        Model.AddRow()
            .AddColumn(f => f.EstimatedAmount);
        Model.AddRow()
            .AddColumn(f => f.RequiredDate, c => { c.Type = FieldType.Date; });
        Model.AddRow()
            .AddColumn(f => f.Supplier);
        Model.AddRow()
            .AddColumn(f => f.Reason, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow()
            .AddColumn(f => f.Attachments, c => { c.Type = FieldType.File; });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender && Model.IsNew)
        {
            // The number is CG, then a 14-digit local timestamp, then three digits from 100 to
            // 998, making 19 characters.
            Model.Data.PurchaseNo = $"CG{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // Re-renders so the values filled in after the first render show in the form.
            await StateChangedAsync();
        }
    }
}
