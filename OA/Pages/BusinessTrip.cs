/*
 * Lists business trip requests in a table and edits them through a flow form dialog.
 * BusinessTripList creates the OA service in OnInitPageAsync and wires the table's query, save and
 * delete actions to it, so New, Edit and Delete depend on that step having run. Edit and Delete
 * check the row's BizStatus before they open a form or delete anything. BusinessTripForm shows one
 * field per row and recomputes Days when either date changes. After its first render it fills in
 * the number, applicant and time on a new record.
 */
using Microsoft.AspNetCore.Components;
using Known;
using Known.Blazor;
using Known.Extensions;
using OA.Entities;
using OA.Services;

namespace OA.Pages;

[Route("/oa/trip")]
[Menu("OABG", "出差申请", "car", 22)]
public class BusinessTripList : BaseTablePage<BusinessTripRequest>
{
    /// <summary>
    /// Assigned in OnInitPageAsync; the actions below dereference it with ! and depend on
    /// initialization having finished.
    /// </summary>
    private IOAService? Service;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();
        // Inline editing is off, so every create and edit goes through the BusinessTripForm dialog
        // configured on the next lines.
        Table.EnableEdit = false;
        Table.FormType = typeof(BusinessTripForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryTripsAsync;

        Table.AddColumn(c => c.TripNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.Destination).Width(150);
        // A null date renders as an empty string instead of throwing.
        Table.AddColumn(c => c.StartDate).Width(100).Template((b, r) => b.Text(r.StartDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.EndDate).Width(100).Template((b, r) => b.Text(r.EndDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.Days).Width(70).Align("center");
        // The status label and tag color are both looked up in LeaveStatus from the row's
        // BizStatus.
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // 如果 URL 带有 ?new=1，则自动打开新建表单
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            // The firstRender guard opens the form once per page load, not on every later
            // re-render.
            New();
        }
    }

    [Action]
    public void New()
    {
        // The new request starts empty; BusinessTripForm fills in the number and applicant after
        // it renders.
        Table.NewForm(Service!.SaveTripAsync, new BusinessTripRequest());
    }

    [Action]
    public void Edit(BusinessTripRequest row)
    {
        // Only draft or returned (fail) records may be edited; any other status shows a warning
        // and no form opens.
        if (row.BizStatus != LeaveStatus.STATUS_DRAFT && row.BizStatus != LeaveStatus.STATUS_FAIL)
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service!.SaveTripAsync, row);
    }

    [Action]
    public void Delete(BusinessTripRequest row)
    {
        // Only records under approval are blocked; drafts, returned records and finished records
        // can still be deleted.
        if (row.BizStatus == LeaveStatus.STATUS_VERIFING)
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service!.DeleteTripsAsync, row);
    }

    public void View(BusinessTripRequest row)
    {
        Table.ViewForm(row);
    }
}

class BusinessTripForm : FlowFormBase<BusinessTripRequest>
{
    /// <summary>
    /// Gives the flow base class the record number; it is null while Model.Data is unset.
    /// </summary>
    protected override string? GetFormNo() => Model.Data?.TripNo;

    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();

        Model.SmallLabel = true;
        Model.AddRow().AddColumn(f => f.Destination);
        Model.AddRow().AddColumn(f => f.StartDate, c => c.Type = FieldType.Date);
        Model.AddRow().AddColumn(f => f.EndDate, c => c.Type = FieldType.Date);
        Model.AddRow().AddColumn(f => f.Days);
        Model.AddRow().AddColumn(f => f.EstimatedAmount);
        Model.AddRow().AddColumn(f => f.Purpose, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow().AddColumn(f => f.Attachments, c => c.Type = FieldType.File);

        // Runs only for the two date fields and only when both have values, so clearing a date
        // leaves the previous Days unchanged.
        Model.OnFieldChanged = (field) =>
        {
            if (field == nameof(BusinessTripRequest.StartDate) || field == nameof(BusinessTripRequest.EndDate))
            {
                if (Model.Data.StartDate.HasValue && Model.Data.EndDate.HasValue)
                {
                    // Inclusive day count: a trip from the 1st to the 3rd is 2 days apart, plus 1,
                    // giving 3. A one-day trip gives 1.
                    Model.Data.Days = (Model.Data.EndDate.Value - Model.Data.StartDate.Value).Days + 1;
                }
            }
        };
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Only new records get generated values; an edited record keeps its stored number and
        // applicant.
        if (firstRender && Model.IsNew)
        {
            // "CC" plus a 14-digit timestamp plus a random number from 100 to 998 (the upper bound
            // of Next is exclusive), 19 characters in all.
            Model.Data.TripNo = $"CC{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // Triggers a re-render so the values set after the first render appear in the form
            // fields.
            await StateChangedAsync();
        }
    }
}
