/*
 * Lists expense reimbursements, with queries, saves, deletes and submission going through
 * IOAService, and sets ExpenseForm as the table's form type so new, edit and view open it. Edit,
 * delete and submit are gated by BizStatus, whose codes on this page are Draft, Fail and Verifing.
 * Status tags reuse the LeaveStatus names and colours.
 */
using AntDesign;
using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Services.OA;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RenvaNo.Pages.OA;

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

        // The service query is used as is; this page adds no applicant filter of its own.
        Table.OnQuery = Service.QueryExpensesAsync;

        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.ExpType).Width(80).Template((b, r) => b.Tag(r.ExpType));
        Table.AddColumn(c => c.Amount).Width(100).Align("right");
        Table.AddColumn(c => c.BizStatus).Width(80)
            .Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    [Action]
    public void New()
    {
        // Starts from an empty entity; ExpenseForm fills in number and applicant after its first
        // render.
        Table.NewForm(Service.SaveExpenseAsync, new ExpenseReimbursement());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (firstRender)
        {
            // Same first-render check as on the dynamic form list: "new=1" must be the first query
            // parameter.
            if (Navigation.Uri.Contains("?new=1"))
            {
                New();
            }
        }
    }

    [Action]
    public void Edit(ExpenseReimbursement row)
    {
        // Only Draft and Fail records may be edited or submitted.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service.SaveExpenseAsync, row);
    }

    [Action]
    public void Delete(ExpenseReimbursement row)
    {
        // Verifing is the only status that blocks deletion here.
        if (row.BizStatus == "Verifing")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeleteExpensesAsync, row);
    }

    [Action]
    public async Task Submit(ExpenseReimbursement row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }

        // Nothing is sent until the user confirms; a valid result reloads the table, otherwise the
        // service's message is shown and the table is left as it was.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var result = await Service.SubmitExpenseAsync(row);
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
    public void View(ExpenseReimbursement row)
    {
        // Read-only display through the table's form, with no service call.
        Table.ViewForm(row);
    }
}
