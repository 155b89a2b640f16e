/*
 * Lists payment requests in a table and edits them through a flow form. PaymentList sets up the
 * table in OnInitPageAsync and connects the service's query, save, delete and submit calls to the
 * row actions. Edit and Submit accept only rows whose BizStatus is Draft or Fail, while Delete
 * refuses only Verifing rows. PaymentForm lays out the fields. On its first render for a new
 * record, it stamps a payment number and the applicant.
 */
using Known.Blazor;
using Known.Constants;
using Known.Entities;
using Known.Extensions;
using Known.Mails;
using Known.Pages;
using Known.WorkFlows;

namespace OA.Pages;

[Route("/oa/payment")]
[Menu("OABG", "付款申请", "wallet", 26)]
public class PaymentList : BaseTablePage<PaymentRequest>
{
    /// <summary>
    /// Stays null until OnInitPageAsync assigns it, and every action below calls through it.
    /// </summary>
    private OA.Services.IOAService Service = null!;
    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<OA.Services.IOAService>();

        // Rows are not edited inline; changes go through PaymentForm at the width and label size
        // set here.
        Table.EnableEdit = false;
        Table.FormType = typeof(PaymentForm);
        Table.Form = new() { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryPaymentsAsync;

        Table.AddColumn(c => c.PaymentNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.PayeeName).Width(150);
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.PaymentType).Width(80).Template((b, r) => b.Tag(r.PaymentType));
        Table.AddColumn(c => c.PaymentAmount).Width(100).Align("right");
        Table.AddColumn(c => c.ContractName).Width(150);
        // The tag text and colour both come from LeaveStatus, looked up by the raw BizStatus
        // value.
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    [Action]
    public void New()
    {
        Table.NewForm(Service.SavePaymentAsync, new PaymentRequest());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Runs only on the first render, when the URL contains ?new=1, as in /oa/payment?new=1. A
        // URL like ?x=2&new=1 has no such substring, so it opens nothing.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void Edit(PaymentRequest row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service.SavePaymentAsync, row);
    }

    [Action]
    public void Delete(PaymentRequest row)
    {
        // Only Verifing rows are stopped here; every other status, Draft and Fail included,
        // reaches the delete call.
        if (row.BizStatus == "Verifing") { UI.Warning("审批中的单据不能删除"); return; }
        Table.Delete(Service.DeletePaymentsAsync, row);
    }

    [Action]
    public async Task Submit(PaymentRequest row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var res = await Service.SubmitPaymentAsync(row);
            // A valid result reloads the table so the row shows its new status; otherwise the
            // service's message is shown.
            if (res.IsValid) { UI.Success("提交成功"); await Table.RefreshAsync(); }
            else UI.Error(res.Message);
        });
    }

    [Action]
    public void View(PaymentRequest row) => Table.ViewForm(row);
}

class PaymentForm : FlowFormBase<PaymentRequest>
{
    protected override string? GetFormNo() => Model.Data?.PaymentNo;
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;
        Model.AddRow().AddColumn(f => f.PaymentType, c => { c.Type = FieldType.RadioList; c.Codes = PaymentType.GetCodes(); });
        Model.AddRow().AddColumn(f => f.PayeeName);
        Model.AddRow().AddColumn(f => f.BankAccount);
        Model.AddRow().AddColumn(f => f.BankName);
        Model.AddRow().AddColumn(f => f.PaymentAmount);
        Model.AddRow().AddColumn(f => f.ContractName);
        Model.AddRow().AddColumn(f => f.PlannedDate, c => { c.Type = FieldType.Date; });
        Model.AddRow().AddColumn(f => f.Reason, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow().AddColumn(f => f.Attachments, c => { c.Type = FieldType.File; });
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender && Model.IsNew)
        {
            // FK, then the local time to the second as 14 digits, then Random.Next(100, 999),
            // which gives 100 to 998. That makes 19 characters, and two forms opened in the same
            // second differ only by the suffix.
            Model.Data!.PaymentNo = $"FK{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // Rerenders so the values set after the first render show in the fields.
            await StateChangedAsync();
        }
    }
}
