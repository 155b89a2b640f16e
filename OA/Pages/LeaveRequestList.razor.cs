/*
 * Lists leave requests in a table that gets its rows from the OA service's leave query, and uses
 * LeaveRequestForm, a flow-aware popup, to create, edit and view them. Edit, Delete and Submit
 * each check BizStatus first. Submit also asks for confirmation, sends the row to the service, and
 * reloads the table when the result is valid. LeaveRequestForm lays out the leave fields and fills
 * in a number, the applicant and a time on new requests after its first render.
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
/// 请假申请列表页面。
/// </summary>
[Route("/oa/leave")]
[Menu("OABG", "请假申请", "file-text", 21)]
public class LeaveRequestList : BaseTablePage<LeaveRequest>
{
    private IOAService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();
        Table.EnableEdit = false;
        Table.FormType = typeof(LeaveRequestForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryLeaveRequestsAsync;

        // The request number stays pinned to the left edge when the table scrolls horizontally.
        Table.AddColumn(c => c.LeaveNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.LeaveType).Width(80)
            .Template((b, r) => b.Tag(r.LeaveType));
        // Null dates render as empty text instead of being passed to the format call.
        Table.AddColumn(c => c.StartDate).Width(100)
            .Template((b, r) => b.Text(r.StartDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.EndDate).Width(100)
            .Template((b, r) => b.Text(r.EndDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.Days).Width(70).Align("center");
        Table.AddColumn(c => c.BizStatus).Width(80)
            .Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150)
            .Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    [Action]
    public void New()
    {
        Table.NewForm(Service.SaveLeaveRequestAsync, new LeaveRequest());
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
    public void Edit(LeaveRequest row)
    {
        // A null status fails both comparisons, like any status other than Draft or Fail, so it
        // gets the warning instead of the editor.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Toast().Warning("只有草稿或退回状态的请假单才能编辑");
            return;
        }
        Table.EditForm(Service.SaveLeaveRequestAsync, row);
    }

    [Action]
    public void Delete(LeaveRequest row)
    {
        // Only Verifing blocks deletion; every other status, including null, goes on to the delete
        // call.
        if (row.BizStatus == "Verifing")
        {
            UI.Toast().Warning("审批中的请假单不能删除");
            return;
        }
        Table.Delete(Service.DeleteLeaveRequestsAsync, row);
    }

    [Action]
    public async Task Submit(LeaveRequest row)
    {
        // Same rule as Edit: null, or any status other than Draft or Fail, is refused before the
        // confirm dialog is shown.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Toast().Warning("只有草稿或退回状态的请假单才能提交");
            return;
        }

        // The submit call runs inside the confirm callback, so the service is reached only from
        // there and not directly by the action.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var result = await Service.SubmitLeaveRequestAsync(row);
            if (result.IsValid)
            {
                UI.Toast().Success("提交成功");
                // The table is reloaded only on success; on failure the service's message is shown
                // and the list is left as it was.
                await Table.RefreshAsync();
            }
            else
            {
                UI.Toast().Error(result.Message);
            }
        });
    }

    [Action]
    public void View(LeaveRequest row)
    {
        Table.ViewForm(row);
    }
}

/// <summary>
/// 请假申请弹窗表单。
/// </summary>
internal class LeaveRequestForm : FlowFormBase<LeaveRequest>
{
    /// <summary>
    /// FlowFormBase shows this number in the header only when it is not blank, so a new request
    /// shows none until its first render fills LeaveNo.
    /// </summary>
    protected override string? GetFormNo() => Model.Data?.LeaveNo;

    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;

        Model.AddRow()
            .AddColumn(f => f.LeaveType, c => { c.Type = FieldType.Select; c.Category = "LeaveType"; c.Codes = LeaveType.GetCodes(); });
        Model.AddRow()
            .AddColumn(f => f.StartDate, c => c.Type = FieldType.Date);
        Model.AddRow()
            .AddColumn(f => f.EndDate, c => c.Type = FieldType.Date);
        Model.AddRow()
            .AddColumn(f => f.Days);
        Model.AddRow()
            .AddColumn(f => f.Reason, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow()
            .AddColumn(f => f.Phone);
        Model.AddRow()
            .AddColumn(f => f.Attachments, c => { c.Type = FieldType.Upload; });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // The base runs first, so FlowFormBase's flow-step lookup has finished; only new requests
        // get defaults, so a saved request keeps its stored number and applicant.
        if (firstRender && Model.IsNew)
        {
            // Next(100, 999) excludes 999, so the suffix is always three digits from 100 to 998,
            // after LV and a 14-digit timestamp.
            Model.Data!.LeaveNo = $"LV{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // Re-renders so the header built by FlowFormBase shows the new number, applicant and
            // time.
            await StateChangedAsync();
        }
    }
}
