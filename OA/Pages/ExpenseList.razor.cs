/*
 * Lists expense reimbursements in a table that gets its rows from the OA service's expense query,
 * and uses ExpenseForm, a flow-aware popup, to create, edit and view them. Edit and Delete check
 * the row's BizStatus before passing the row and a service save or delete method to the table.
 * ExpenseForm fills in a number, the applicant and a time on new records after its first render.
 */
using AntDesign;
using AntDesign.TableModels;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using OA.Entities;
using OA.Services;

namespace OA.Pages;

/// <summary>
/// 报销申请列表页面。
/// </summary>
[Route("/oa/expense")]
[Menu("OABG", "报销申请", "dollar", 21)]
public class ExpenseList : BaseTablePage<ExpenseReimbursement>
{
    private IOAService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();
        Table.EnableEdit = false;
        Table.FormType = typeof(ExpenseForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryExpensesAsync;

        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.ExpType).Width(80)
            .Template((b, r) => b.Tag(r.ExpType));
        Table.AddColumn(c => c.Amount).Width(100)
            .Align("right");
        // Status labels and colours come from the LeaveStatus helpers, the same ones the leave
        // list uses.
        Table.AddColumn(c => c.BizStatus).Width(80)
            .Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150)
            .Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    [Action]
    public void New()
    {
        Table.NewForm(Service.SaveExpenseAsync, new ExpenseReimbursement());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // The form opens only on the first render, so later re-renders do not reopen it; "?new=1"
        // may appear anywhere in the URI.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
            New();
    }

    [Action]
    public void Edit(ExpenseReimbursement row)
    {
        // A null status fails both comparisons, like any status other than Draft or Fail, so it
        // gets the warning instead of the editor.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Toast().Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service.SaveExpenseAsync, row);
    }

    [Action]
    public void Delete(ExpenseReimbursement row)
    {
        // Only Verifing blocks deletion; every other status, including null, goes on to the delete
        // call.
        if (row.BizStatus == "Verifing")
        {
            UI.Toast().Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeleteExpensesAsync, row);
    }

    [Action]
    public void View(ExpenseReimbursement row)
    {
        Table.ViewForm(row);
    }
}

/// <summary>
/// 费用报销单弹窗表单。
/// </summary>
internal class ExpenseForm : FlowFormBase<ExpenseReimbursement>
{
    /// <summary>
    /// FlowFormBase shows this number in the header only when it is not blank, so a new form shows
    /// none until its first render fills ExpNo.
    /// </summary>
    protected override string? GetFormNo() => Model.Data?.ExpNo;

    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;

        Model.AddRow()
            .AddColumn(f => f.ExpType, c => { c.Type = FieldType.Select; c.Codes = ExpenseType.GetCodes(); });
        Model.AddRow()
            .AddColumn(f => f.Amount);
        Model.AddRow()
            .AddColumn(f => f.Reason, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow()
            .AddColumn(f => f.Attachments, c => { c.Type = FieldType.Upload; });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // The base runs first, so FlowFormBase's flow-step lookup has finished; only new records
        // get defaults, so a saved record keeps its stored number and applicant.
        if (firstRender && Model.IsNew)
        {
            // Next(100, 999) excludes 999, so the suffix is always three digits from 100 to 998,
            // after BX and a 14-digit timestamp.
            Model.Data!.ExpNo = $"BX{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // Re-renders so the header built by FlowFormBase shows the new number, applicant and
            // time.
            await StateChangedAsync();
        }
    }
}
