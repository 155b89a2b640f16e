/*
 * Lays out the expense reimbursement fields on the flow form base, which adds the approval panel,
 * and fills in number, applicant and time for a new record once it first renders.
 */
using RenvaNo.Entities.OA;
using Known;
using Known.Blazor;

namespace RenvaNo.Pages.OA;

class ExpenseForm : FlowFormBase<ExpenseReimbursement>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();

        Model.SmallLabel = true;
        // Read-only because the number is generated after first render.
        Model.AddRow().AddColumn(f => f.ExpNo, c => c.ReadOnly = true);
        Model.AddRow().AddColumn(f => f.ExpType, c =>
        {
            c.Type = FieldType.Select;
            // Options come from the ExpenseType code list.
            c.Codes = ExpenseType.GetCodes();
        });
        Model.AddRow().AddColumn(f => f.Amount);
        Model.AddRow().AddColumn(f => f.Reason, c =>
        {
            c.Type = FieldType.TextArea;
            c.Rows = 3;
        });
        Model.AddRow().AddColumn(f => f.Attachments, c => c.Type = FieldType.Upload);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (firstRender)
        {
            if (Model.IsNew)
            {
                // "BX" plus 14 timestamp digits plus a random three-digit number; applicant values
                // come from the current user, and StateChangedAsync redraws since they are set
                // after rendering.
                Model.Data.ExpNo = $"BX{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                Model.Data.ApplyName = Context.CurrentUser?.Name;
                Model.Data.ApplyBy = Context.CurrentUser?.UserName;
                Model.Data.ApplyTime = DateTime.Now;
                await StateChangedAsync();
            }
        }
    }
}
