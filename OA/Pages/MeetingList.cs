/*
 * Lists meeting requests in a table and sends every row action through IOAService, with
 * MeetingForm as the dialog for creating, editing and viewing. OnInitPageAsync creates the
 * service, binds its query to the table and builds the columns, so every action depends on that
 * having run first. Editing and submitting are allowed only for Draft or Fail rows, deletion is
 * refused while Verifing, and a URL containing ?new=1 opens an empty form once on first render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Known;
using Known.Blazor;
using Known.Extensions;
using OA.Entities;
using OA.Services;

namespace OA.Pages;

[Route("/oa/meeting")]
[Menu("OABG", "会议申请", "calendar", 29)]
public class MeetingList : BaseTablePage<MeetingRequest>
{
    /// <summary>
    /// Stays null until OnInitPageAsync assigns it, and both the table query and the actions use
    /// it.
    /// </summary>
    private IOAService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();
        // Inline editing is off, so records change only through the MeetingForm dialog configured
        // below, which is 800 wide with small labels.
        Table.EnableEdit = false;
        Table.FormType = typeof(MeetingForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryMeetingsAsync;
        Table.AddColumn(c => c.MeetingNo, false).Width(130).Fixed("left");
        Table.AddColumn(c => c.MeetingTitle, false).Width(150);
        Table.AddColumn(c => c.ApplyName, false).Width(80);
        Table.AddColumn(c => c.Department, false).Width(120);
        Table.AddColumn(c => c.MeetingRoom, false).Width(100).Template((b, r) => b.Tag(r.MeetingRoom));
        Table.AddColumn(c => c.StartTime, false).Width(140).Template((b, r) => b.Text(r.StartTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
        Table.AddColumn(c => c.EndTime, false).Width(140).Template((b, r) => b.Text(r.EndTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
        Table.AddColumn(c => c.ParticipantCount, false).Width(70).Align("center");
        Table.AddColumn(c => c.BizStatus, false).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime, false).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Only the first render checks the URL, so later re-renders of the same page do not open
        // the form again.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void New()
    {
        Table.NewForm(Service.SaveMeetingAsync, new MeetingRequest());
    }

    [Action]
    public void Edit(MeetingRequest row)
    {
        // A Verifing row fails both comparisons and gets a warning instead of the form; only Draft
        // and Fail pass.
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
        // Only Verifing blocks deletion; Draft, Fail and any other status go on to the table's
        // delete.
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
        // The service call runs only after the user confirms. A valid result refreshes the table
        // so the row shows its new status; otherwise the result's message is shown.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var result = await Service.SubmitMeetingAsync(row);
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
    public void View(MeetingRequest row)
    {
        Table.ViewForm(row);
    }
}

internal class MeetingForm : FlowFormBase<MeetingRequest>
{
    protected override string GetFormNo() => Model.Data?.MeetingNo;

    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;
        Model.AddRow().AddColumn(f => f.MeetingTitle);
        Model.AddRow().AddColumn(f => f.MeetingRoom, c =>
        {
            c.Type = Known.FieldType.Select;
            c.Codes = MeetingRoom.GetCodes();
        });
        Model.AddRow().AddColumn(f => f.StartTime, c => c.Type = Known.FieldType.DateTime);
        Model.AddRow().AddColumn(f => f.EndTime, c => c.Type = Known.FieldType.DateTime);
        Model.AddRow().AddColumn(f => f.ParticipantCount);
        Model.AddRow().AddColumn(f => f.Participants);
        Model.AddRow().AddColumn(f => f.Equipment);
        Model.AddRow().AddColumn(f => f.Description, c => { c.Type = Known.FieldType.TextArea; c.Rows = 3; });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender && Model.IsNew)
        {
            // On a new record's first render, the number is HY plus a 14-digit timestamp plus a
            // random suffix from 100 to 998, 19 characters in all; StateChangedAsync then
            // re-renders so the filled fields appear.
            Model.Data.MeetingNo = $"HY{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            await StateChangedAsync();
        }
    }
}
