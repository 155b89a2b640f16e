/*
 * Provides the leave-request list page and its pop-up form. The list page creates an IOAService
 * during page init, and every query, save, delete and submission goes through it. The table uses
 * LeaveRequestForm for new, edit and view. Row actions check BizStatus first: edit and submit need
 * "Draft" or "Fail", and delete is refused for "Verifing". For a new record only, the form fills
 * in a generated number and the current user's details after its first render.
 */
using Microsoft.AspNetCore.Components;
using Known;
using Known.Blazor;
using Known.Extensions;
using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Services.OA;

namespace RenvaNo.Pages.OA;

[Route("/oa/leave"), Menu("OABG", "请假申请", "file-text", 21)]
public class LeaveRequestList : BaseTablePage<LeaveRequest>
{
    /// <summary>
    /// Assigned in OnInitPageAsync, and every action below calls through it, so page init must have
    /// run first.
    /// </summary>
    IOAService Service;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();
        Table.EnableEdit = false;
        Table.FormType = typeof(LeaveRequestForm);
        Table.Form = new() { Width = 800, SmallLabel = true };
        // Binding the method group reads Service at this moment, so the service must already be
        // created above or this line throws.
        Table.OnQuery = Service.QueryLeaveRequestsAsync;
        Table.AddColumn(c => c.LeaveNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.LeaveType).Width(80).Template((b, r) =>
        {
            b.Tag(r.LeaveType);
        });
        Table.AddColumn(c => c.StartDate).Width(100).Template((b, r) =>
        {
            // A null date renders as empty text, and a set date shows only the day part.
            b.Text(r.StartDate?.ToString("yyyy-MM-dd") ?? "");
        });
        Table.AddColumn(c => c.EndDate).Width(100).Template((b, r) =>
        {
            b.Text(r.EndDate?.ToString("yyyy-MM-dd") ?? "");
        });
        Table.AddColumn(c => c.Days).Width(70).Align("center");
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) =>
        {
            // The raw status code is shown as its LeaveStatus name in that status's color.
            b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus));
        });
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) =>
        {
            b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? "");
        });
    }

    [Action]
    public void New()
    {
        // Starts from an empty LeaveRequest; the form fills in the number and applicant after it
        // first renders.
        Table.NewForm(Service.SaveLeaveRequestAsync, new LeaveRequest());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
        {
            // A URL carrying "?new=1" opens the new-request form at once; checking only on first
            // render keeps later re-renders from reopening it.
            if (Navigation.Uri.Contains("?new=1"))
                New();
        }
    }

    [Action]
    public void Edit(LeaveRequest row)
    {
        // Only drafts and returned ("Fail") requests may change; any other status gets a warning
        // and no form opens.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的请假单才能编辑");
            return;
        }
        Table.EditForm(Service.SaveLeaveRequestAsync, row);
    }

    [Action]
    public void Delete(LeaveRequest row)
    {
        // Only rows under approval are blocked; any other status, finished ones included, can be
        // deleted.
        if (row.BizStatus == "Verifing")
        {
            UI.Warning("审批中的请假单不能删除");
            return;
        }
        Table.Delete(Service.DeleteLeaveRequestsAsync, row);
    }

    [Action]
    public async Task Submit(LeaveRequest row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的请假单才能提交");
            return;
        }
        // The service is called only from the confirm callback; on success the table reloads so
        // the row shows its new status, otherwise the service's message is shown.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var res = await Service.SubmitLeaveRequestAsync(row);
            if (res.IsValid)
            {
                UI.Success("提交成功");
                await Table.RefreshAsync();
            }
            else
                UI.Error(res.Message);
        });
    }

    [Action]
    public void View(LeaveRequest row)
    {
        // Viewing has no status check, unlike edit, submit and delete.
        Table.ViewForm(row);
    }
}

/// <summary>
/// Pop-up form for a single leave request, with each field on its own row.
/// </summary>
class LeaveRequestForm : FlowFormBase<LeaveRequest>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;
        // Read-only because the number is generated for new records in OnAfterRenderAsync.
        Model.AddRow().AddColumn(f => f.LeaveNo, c =>
        {
            c.ReadOnly = true;
        });
        Model.AddRow().AddColumn(f => f.LeaveType, c =>
        {
            c.Type = FieldType.Select;
            c.Category = "LeaveType";
            // Select choices come from LeaveType.GetCodes().
            c.Codes = LeaveType.GetCodes();
        });
        Model.AddRow().AddColumn(f => f.StartDate, c =>
        {
            c.Type = FieldType.Date;
        });
        Model.AddRow().AddColumn(f => f.EndDate, c =>
        {
            c.Type = FieldType.Date;
        });
        Model.AddRow().AddColumn(f => f.Days);
        Model.AddRow().AddColumn(f => f.Reason, c =>
        {
            c.Type = FieldType.TextArea;
            c.Rows = 3;
        });
        Model.AddRow().AddColumn(f => f.Phone);
        Model.AddRow().AddColumn(f => f.Attachments, c =>
        {
            c.Type = FieldType.File;
        });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // The defaults are set after the first render of a new record, then StateChangedAsync
        // redraws so the form shows them.
        if (firstRender && Model.IsNew)
        {
            // "LV", then the 14-digit local timestamp, then Random.Next(100, 999), which yields
            // 100 through 998; that gives 2+14+3 = 19 characters.
            Model.Data.LeaveNo = $"LV{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            // With no current user, both applicant fields stay null.
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            await StateChangedAsync();
        }
    }
}
