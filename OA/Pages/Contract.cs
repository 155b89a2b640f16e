/*
 * Lists contract signing requests, edits them in a flow form dialog and submits them for approval.
 * ContractList creates the OA service during page initialization and binds the table's query, save
 * and delete actions to it. Edit, Delete and Submit each check BizStatus before they call the
 * service. Submit also waits for the user to confirm, then refreshes the table once the service
 * accepts the request. ContractForm shows one field per row, draws the contract type choices from
 * ContractType, and fills in the number and applicant on a new record after its first render.
 */
using Microsoft.AspNetCore.Components;
using Known;
using Known.Blazor;
using Known.Extensions;
using OA.Entities;
using OA.Services;

namespace OA.Pages;

[Route("/oa/contract")]
[Menu("OABG", "合同签订", "audit", 26)]
public class ContractList : BaseTablePage<ContractSigningRequest>
{
    /// <summary>
    /// Set in OnInitPageAsync; New, Edit, Delete and Submit dereference it with ! and need that
    /// call to have finished first.
    /// </summary>
    private IOAService? Service;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();
        // Inline editing is off, so records are created and changed only through the ContractForm
        // dialog.
        Table.EnableEdit = false;
        Table.FormType = typeof(ContractForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryContractsAsync;

        Table.AddColumn(c => c.ContractNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ContractName).Width(150);
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        // The raw ContractType value is shown as the tag text, without a name lookup.
        Table.AddColumn(c => c.ContractType).Width(80).Template((b, r) => b.Tag(r.ContractType));
        Table.AddColumn(c => c.ContractAmount).Width(100).Align("right");
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    [Action]
    public void New()
    {
        // The empty request gets its number and applicant from ContractForm after the form
        // renders.
        Table.NewForm(Service!.SaveContractAsync, new ContractSigningRequest());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Checked only on first render, so a "?new=1" link opens the new form once per page load.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void Edit(ContractSigningRequest row)
    {
        // Editing is limited to draft and returned (fail) records; other statuses get a warning.
        if (row.BizStatus != LeaveStatus.STATUS_DRAFT && row.BizStatus != LeaveStatus.STATUS_FAIL)
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service!.SaveContractAsync, row);
    }

    [Action]
    public void Delete(ContractSigningRequest row)
    {
        // Only records under approval are protected from deletion.
        if (row.BizStatus == LeaveStatus.STATUS_VERIFING)
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service!.DeleteContractsAsync, row);
    }

    /// <summary>
    /// Uses the same draft-or-returned rule as Edit, so a record under approval or already finished
    /// cannot be submitted again.
    /// </summary>
    public async Task Submit(ContractSigningRequest row)
    {
        if (row.BizStatus != LeaveStatus.STATUS_DRAFT && row.BizStatus != LeaveStatus.STATUS_FAIL)
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }

        // The service call runs only inside this callback, so cancelling the confirmation leaves
        // the record unchanged.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var result = await Service!.SubmitContractAsync(row);
            // On success the table reloads so the row shows its new status. On failure the
            // service's message is shown and the table is not reloaded.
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

    public void View(ContractSigningRequest row)
    {
        Table.ViewForm(row);
    }
}

class ContractForm : FlowFormBase<ContractSigningRequest>
{
    /// <summary>
    /// Supplies the contract number to the flow base class; it is null before Model.Data is set.
    /// </summary>
    protected override string? GetFormNo() => Model.Data?.ContractNo;

    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();

        Model.SmallLabel = true;
        Model.AddRow().AddColumn(f => f.ContractName);
        // The select options come from ContractType.GetCodes(), the same values the list shows as
        // tags.
        Model.AddRow().AddColumn(f => f.ContractType, c => { c.Type = FieldType.Select; c.Codes = ContractType.GetCodes(); });
        Model.AddRow().AddColumn(f => f.PartyA);
        Model.AddRow().AddColumn(f => f.PartyB);
        Model.AddRow().AddColumn(f => f.ContractAmount);
        Model.AddRow().AddColumn(f => f.SignDate, c => c.Type = FieldType.Date);
        Model.AddRow().AddColumn(f => f.StartDate, c => c.Type = FieldType.Date);
        Model.AddRow().AddColumn(f => f.EndDate, c => c.Type = FieldType.Date);
        Model.AddRow().AddColumn(f => f.Reason, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow().AddColumn(f => f.Attachments, c => c.Type = FieldType.File);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Generated values are written only for new records, so editing never replaces an existing
        // contract number.
        if (firstRender && Model.IsNew)
        {
            // "HT" plus a 14-digit timestamp plus a random number from 100 to 998, 19 characters
            // in total.
            Model.Data.ContractNo = $"HT{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // Re-renders so the values assigned after the first render appear in the form.
            await StateChangedAsync();
        }
    }
}
