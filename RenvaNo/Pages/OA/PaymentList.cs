/*
 * Lists payment requests in a table page and edits them through a flow form. OnInitPageAsync
 * creates the OA service, then sets the table's query, form type and columns. New, Edit, Delete
 * and View pass rows to the table's form or delete helpers with the service's save or delete
 * calls, and Edit and Delete check BizStatus first. PaymentForm lays out the payee, bank, amount
 * and attachment fields, and after its first render it fills in the number and applicant data for
 * a new record.
 */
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
/// 付款申请列表。
/// </summary>
[Route("/oa/payment")]
public class PaymentList : BaseTablePage<PaymentRequest>
{
    private IOAService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        // Created first because OnQuery and the New, Edit and Delete callbacks bind to this
        // instance's methods.
        Service = await CreateServiceAsync<IOAService>();

        Table.EnableEdit = false;
        Table.FormType = typeof(PaymentForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryPaymentsAsync;

        Table.AddColumn(c => c.PaymentNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.PayeeName).Width(150);
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        // The tag's text is the stored PaymentType value itself.
        Table.AddColumn(c => c.PaymentType).Width(80).Template((b, r) => b.Tag(r.PaymentType));
        Table.AddColumn(c => c.PaymentAmount).Width(100).Align("right");
        Table.AddColumn(c => c.PlannedDate).Width(100).Template((b, r) => b.Text(r.PlannedDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) =>
            b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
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
        // This is checked only on the first render; a URI containing ?new=1 opens an empty form
        // straight away.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
            New();
    }

    [Action]
    public void Edit(PaymentRequest row)
    {
        // Draft and Fail are the only editable statuses; any other value, null included, warns and
        // returns.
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
        // Only the Verifing status blocks deletion; all other statuses reach the delete call.
        if (row.BizStatus == "Verifing")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeletePaymentsAsync, row);
    }

    [Action]
    public void View(PaymentRequest row)
    {
        Table.ViewForm(row);
    }
}

class PaymentForm : FlowFormBase<PaymentRequest>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;

        Model.AddRow().AddColumn(f => f.PaymentNo, c => { c.ReadOnly = true; });
        // The selectable payment types come from the codes PaymentType.GetCodes returns.
        Model.AddRow().AddColumn(f => f.PaymentType, c => { c.Type = FieldType.Select; c.Codes = PaymentType.GetCodes(); });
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
            // The number is FK, then a 14-digit timestamp, then a value from 100 to 998, for 19
            // characters in all. This runs only for a new record, and StateChangedAsync re-renders
            // so the read-only number field shows it.
            Model.Data.PaymentNo = $"FK{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            await StateChangedAsync();
        }
    }
}
