using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Services.OA;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RenvaNo.Pages.OA;

/// <summary>
/// 采购申请列表。
/// </summary>
[Route("/oa/purchase")]
[Menu("OABG", "采购申请", "shopping-cart", 27)]
public class PurchaseList : BaseTablePage<PurchaseRequest>
{
    /// <summary>
    /// Assigned in OnInitPageAsync before any action can run; the null-forgiving default only
    /// satisfies the compiler.
    /// </summary>
    private IOAService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();

        // Editing is forced through the Edit action so the Draft/Fail rule holds.
        Table.EnableEdit = false;
        Table.FormType = typeof(PurchaseForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryPurchasesAsync;

        Table.AddColumn(c => c.PurchaseNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ItemName).Width(150);
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.PurchaseType).Width(80).Template((b, r) => b.Tag(r.PurchaseType));
        Table.AddColumn(c => c.Quantity).Width(70).Align("center");
        Table.AddColumn(c => c.Unit).Width(50).Align("center");
        // Only the estimated total is listed; unit price is visible on the form.
        Table.AddColumn(c => c.EstimatedAmount).Width(100).Align("right");
        // Uses LeaveStatus names and colours, so purchase BizStatus shares its code set.
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) =>
            b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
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
        // Runs once after the table exists, so a "?new=1" link opens a blank purchase form
        // directly.
        if (firstRender)
        {
            if (Navigation.Uri.Contains("?new=1"))
                New();
        }
    }

    [Action]
    public void Edit(PurchaseRequest row)
    {
        // Only "Draft" or "Fail" rows may be edited; a null or any other status is refused.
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
        // Deletion is blocked only for "Verifing"; the string must match the stored code exactly.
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
        // Same gate as editing: a request can be sent for approval only from Draft or after being
        // returned.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }
        // Submission happens only on confirmation; on failure the service message is shown and the
        // table is not reloaded.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var result = await Service.SubmitPurchaseAsync(row);
            if (result.IsValid)
            {
                UI.Success("提交成功");
                await Table.RefreshAsync();
            }
            else
            {
                UI.Error(result.Message);
            }
        });
    }

    [Action]
    public void View(PurchaseRequest row)
    {
        Table.ViewForm(row);
    }
}

/// <summary>
/// Form for one purchase request; quantity, price and amount are separate inputs and none is
/// derived from the others here.
/// </summary>
class PurchaseForm : FlowFormBase<PurchaseRequest>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;

        Model.AddRow().AddColumn(f => f.PurchaseNo, c => { c.ReadOnly = true; });
        // Options come from PurchaseType codes; the list shows the stored code as a tag.
        Model.AddRow().AddColumn(f => f.PurchaseType, c => { c.Type = FieldType.Select; c.Codes = PurchaseType.GetCodes(); });
        Model.AddRow().AddColumn(f => f.ItemName);
        Model.AddRow().AddColumn(f => f.Quantity);
        Model.AddRow().AddColumn(f => f.Unit);
        Model.AddRow().AddColumn(f => f.EstimatedPrice);
        Model.AddRow().AddColumn(f => f.EstimatedAmount);
        Model.AddRow().AddColumn(f => f.Supplier);
        Model.AddRow().AddColumn(f => f.ExpectedDate, c => { c.Type = FieldType.Date; });
        Model.AddRow().AddColumn(f => f.Reason, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Defaults apply only to new records and only once, after the model is bound.
        if (firstRender && Model.IsNew)
        {
            // "CG", 14 digits of local time to the second, then 100 to 998: 19 characters; forms
            // opened in the same second can collide.
            Model.Data.PurchaseNo = $"CG{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100, 999)}";
            // Null when no user is signed in, leaving the applicant fields empty.
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            await StateChangedAsync();
        }
    }
}
