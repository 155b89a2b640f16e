/*
 * Lists payment requests in a table and wires new, edit, delete and view actions to IOAService,
 * with PaymentForm as the dialog. The service created in OnInitPageAsync also supplies the table's
 * query.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Known;
using Known.Blazor;
using Known.Extensions;
using OA.Entities;
using OA.Services;

namespace OA.Pages;

[Route("/oa/payment")]
public class PaymentList : BaseTablePage<PaymentRequest>
{
    /// <summary>
    /// Null until OnInitPageAsync creates it; the actions rely on that order.
    /// </summary>
    private IOAService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();
        Table.EnableEdit = false;
        Table.FormType = typeof(PaymentForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryPaymentsAsync;
        Table.AddColumn(c => c.PaymentNo, false).Width(130).Fixed("left");
        Table.AddColumn(c => c.PayeeName, false).Width(150);
        Table.AddColumn(c => c.ApplyName, false).Width(80);
        Table.AddColumn(c => c.Department, false).Width(120);
        Table.AddColumn(c => c.PaymentType, false).Width(80).Template((b, r) => b.Tag(r.PaymentType));
        // Amounts are right-aligned; the planned date shows as a date only, or as empty when null.
        Table.AddColumn(c => c.PaymentAmount, false).Width(100).Align("right");
        Table.AddColumn(c => c.PlannedDate, false).Width(100).Template((b, r) => b.Text(r.PlannedDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.BizStatus, false).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime, false).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Only the first render checks for ?new=1, so the blank form opens once.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void New()
    {
        Table.NewForm(Service.SavePaymentAsync, new PaymentRequest());
    }

    [Action]
    public void Edit(PaymentRequest row)
    {
        // Only Draft or Fail rows can be edited; any other status gets a warning.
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
        // Only Verifing rows are protected from deletion.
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
