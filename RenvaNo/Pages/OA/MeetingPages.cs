/*
 * Provides the meeting-request list page and its pop-up form, built the same way as the leave
 * pages. An IOAService created during page init handles queries, saves, deletes and submissions,
 * and the table uses MeetingForm for new, edit and view. Edit and submit are allowed only for
 * "Draft" or "Fail" rows, and delete is refused for "Verifing". The status column uses LeaveStatus
 * names and colors. For new records, the form fills in a generated number and the applicant after
 * its first render.
 */
using Microsoft.AspNetCore.Components;
using Known;
using Known.Blazor;
using Known.Extensions;
using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Services.OA;

namespace RenvaNo.Pages.OA;

[Route("/oa/meeting"), Menu("OABG", "会议申请", "calendar", 29)]
public class MeetingList : BaseTablePage<MeetingRequest>
{
    /// <summary>
    /// Assigned during OnInitPageAsync; the row actions and the query binding all depend on it
    /// being set.
    /// </summary>
    IOAService Service;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();
        Table.EnableEdit = false;
        Table.FormType = typeof(MeetingForm);
        Table.Form = new() { Width = 800, SmallLabel = true };
        // Reads Service when the delegate is created, so this must come after CreateServiceAsync.
        Table.OnQuery = Service.QueryMeetingsAsync;
        Table.AddColumn(c => c.MeetingNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.MeetingTitle).Width(150);
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.MeetingRoom).Width(100).Template((b, r) =>
        {
            b.Tag(r.MeetingRoom);
        });
        Table.AddColumn(c => c.StartTime).Width(140).Template((b, r) =>
        {
            // Start and end show date plus hour and minute, and a null time shows as empty text.
            b.Text(r.StartTime?.ToString("yyyy-MM-dd HH:mm") ?? "");
        });
        Table.AddColumn(c => c.EndTime).Width(140).Template((b, r) =>
        {
            b.Text(r.EndTime?.ToString("yyyy-MM-dd HH:mm") ?? "");
        });
        Table.AddColumn(c => c.ParticipantCount).Width(70).Align("center");
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) =>
        {
            // The status tag's text and color are looked up through LeaveStatus, the same lookup
            // the leave list uses.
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
        // Opens the form on a fresh MeetingRequest; the number, applicant and apply time are
        // filled in by the form itself.
        Table.NewForm(Service.SaveMeetingAsync, new MeetingRequest());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
        {
            // Checked once, on first render, so a link with "?new=1" lands directly in the
            // new-meeting form.
            if (Navigation.Uri.Contains("?new=1"))
                New();
        }
    }

    [Action]
    public void Edit(MeetingRequest row)
    {
        // Requests under approval or already finished cannot be edited; only "Draft" and returned
        // "Fail" rows reach the form.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service.SaveMeetingAsync, row);
    }

    [Action]
    public void Delete(MeetingRequest row)
    {
        // Deletion is refused only while approval is in progress.
        if (row.BizStatus == "Verifing")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeleteMeetingsAsync, row);
    }

    [Action]
    public async Task Submit(MeetingRequest row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }
        // Nothing is sent until the user confirms; a valid result shows success and reloads the
        // table, and an invalid one shows res.Message.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var res = await Service.SubmitMeetingAsync(row);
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
    public void View(MeetingRequest row)
    {
        // Available in every status, since it opens the form without a save callback.
        Table.ViewForm(row);
    }
}

/// <summary>
/// Pop-up form for one meeting request, one field per row.
/// </summary>
class MeetingForm : FlowFormBase<MeetingRequest>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;
        // Not user-editable; new records get their number from OnAfterRenderAsync.
        Model.AddRow().AddColumn(f => f.MeetingNo, c =>
        {
            c.ReadOnly = true;
        });
        Model.AddRow().AddColumn(f => f.MeetingTitle);
        Model.AddRow().AddColumn(f => f.MeetingRoom, c =>
        {
            c.Type = FieldType.Select;
            // Room choices come from MeetingRoom.GetCodes().
            c.Codes = MeetingRoom.GetCodes();
        });
        Model.AddRow().AddColumn(f => f.StartTime, c =>
        {
            // DateTime fields here, unlike the date-only fields on the leave form, because a
            // meeting needs a time of day.
            c.Type = FieldType.DateTime;
        });
        Model.AddRow().AddColumn(f => f.EndTime, c =>
        {
            c.Type = FieldType.DateTime;
        });
        Model.AddRow().AddColumn(f => f.ParticipantCount);
        Model.AddRow().AddColumn(f => f.Participants);
        Model.AddRow().AddColumn(f => f.Equipment);
        Model.AddRow().AddColumn(f => f.Description, c =>
        {
            c.Type = FieldType.TextArea;
            c.Rows = 3;
        });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Runs once, and only for new records, so editing an existing meeting keeps its stored
        // number and applicant.
        if (firstRender && Model.IsNew)
        {
            // "HY", then the 14-digit local timestamp, then a random 100–998 suffix: 19
            // characters, the same shape as the leave number.
            Model.Data.MeetingNo = $"HY{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // The fields change after rendering, so a redraw is needed for them to appear.
            await StateChangedAsync();
        }
    }
}
