/*
 * Lists purchase requests and handles their create, edit, delete, submit and view steps through a
 * table page and a flow form. PurchaseList creates the service during page init. It points the
 * table's query at that service and binds each row action to a save, delete or submit call, gated
 * by the row's BizStatus. PurchaseForm builds a one-column form. For new records only, it fills in
 * the purchase number, applicant and apply time once the first render is done.
 */
using Known.Blazor;
using Known.Constants;
using Known.Entities;
using Known.Extensions;
using Known.Mails;
using Known.Pages;
using Known.WorkFlows;

namespace OA.Pages;

[Route("/oa/purchase")]
[Menu("OABG", "采购申请", "shopping-cart", 27)]
public class PurchaseList : BaseTablePage<PurchaseRequest>
{
    /// <summary>
    /// All actions and the table query depend on this being assigned in OnInitPageAsync.
    /// </summary>
    private OA.Services.IOAService Service = null!;
    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<OA.Services.IOAService>();

        Table.EnableEdit = false;
        Table.FormType = typeof(PurchaseForm);
        Table.Form = new() { Width = 800, SmallLabel = true };
        // The table fetches its rows through this delegate, and RefreshAsync after a submit reruns
        // it.
        Table.OnQuery = Service.QueryPurchasesAsync;

        Table.AddColumn(c => c.PurchaseNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ItemName).Width(150);
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.PurchaseType).Width(80).Template((b, r) => b.Tag(r.PurchaseType));
        Table.AddColumn(c => c.Quantity).Width(70).Align("center");
        Table.AddColumn(c => c.Unit).Width(50).Align("center");
        Table.AddColumn(c => c.EstimatedAmount).Width(100).Align("right");
        // BizStatus is shown as a tag whose label and colour LeaveStatus maps from the stored
        // value.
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
        // Matches only the literal substring ?new=1, so new=1 must be the first query parameter to
        // open a blank form.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void Edit(PurchaseRequest row)
    {
        // Draft and Fail are the only states that may be edited; any other value, including null,
        // gets a warning.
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
        // Only the Verifing state blocks deletion; every other state passes to
        // DeletePurchasesAsync.
        if (row.BizStatus == "Verifing") { UI.Warning("审批中的单据不能删除"); return; }
        Table.Delete(Service.DeletePurchasesAsync, row);
    }

    [Action]
    public async Task Submit(PurchaseRequest row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }
        // Nothing is submitted until the user accepts the confirmation; the callback then submits
        // and reports the result.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var res = await Service.SubmitPurchaseAsync(row);
            if (res.IsValid) { UI.Success("提交成功"); await Table.RefreshAsync(); }
            else UI.Error(res.Message);
        });
    }

    [Action]
    public void View(PurchaseRequest row) => Table.ViewForm(row);
}

class PurchaseForm : FlowFormBase<PurchaseRequest>
{
    protected override string? GetFormNo() => Model.Data?.PurchaseNo;
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;
        Model.AddRow().AddColumn(f => f.PurchaseType, c => { c.Type = FieldType.RadioList; c.Codes = PurchaseType.GetCodes(); });
        Model.AddRow().AddColumn(f => f.ItemName);
        Model.AddRow().AddColumn(f => f.Quantity);
        Model.AddRow().AddColumn(f => f.Unit);
        Model.AddRow().AddColumn(f => f.EstimatedAmount);
        Model.AddRow().AddColumn(f => f.RequiredDate, c => { c.Type = FieldType.Date; });
        Model.AddRow().AddColumn(f => f.Supplier);
        Model.AddRow().AddColumn(f => f.Reason, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow().AddColumn(f => f.Attachments, c => { c.Type = FieldType.File; });
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Model.IsNew keeps an edited record's number and applicant from being overwritten when
        // the form opens.
        if (firstRender && Model.IsNew)
        {
            // Builds CG followed by 14 time digits and a suffix from 100 to 998. If no user is
            // signed in, the two applicant fields become null.
            Model.Data!.PurchaseNo = $"CG{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            await StateChangedAsync();
        }
    }
}
