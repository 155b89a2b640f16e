/*
 * Lists overtime requests and routes new, edit, delete, submit and view through IOAService, with
 * OvertimeForm as the dialog. The service is created in OnInitPageAsync before the query delegate
 * is bound, and the status checks gate each action before any service call.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Known;
using Known.Blazor;
using Known.Extensions;
using OA.Entities;
using OA.Services;

namespace OA.Pages;

[Route("/oa/overtime")]
[Menu("OABG", "加班申请", "clock-circle", 25)]
public class OvertimeList : BaseTablePage<OvertimeRequest>
{
    /// <summary>
    /// Assigned in OnInitPageAsync; the query and every action use it afterwards.
    /// </summary>
    private IOAService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();
        Table.EnableEdit = false;
        Table.FormType = typeof(OvertimeForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryOvertimesAsync;
        Table.AddColumn(c => c.OvertimeNo, false).Width(130).Fixed("left");
        Table.AddColumn(c => c.ApplyName, false).Width(80);
        Table.AddColumn(c => c.Department, false).Width(120);
        // Overtime date shows without a time part, and a null date leaves the cell empty.
        Table.AddColumn(c => c.OvertimeDate, false).Width(100).Template((b, r) => b.Text(r.OvertimeDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.Hours, false).Width(70).Align("center");
        Table.AddColumn(c => c.BizStatus, false).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime, false).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Opens a blank form once when the page is reached with ?new=1, and only on the first
        // render.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void New()
    {
        Table.NewForm(Service.SaveOvertimeAsync, new OvertimeRequest());
    }

    [Action]
    public void Edit(OvertimeRequest row)
    {
        // The same gate applies as for submit: any status other than Draft or Fail, such as
        // Verifing, only shows a warning.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service.SaveOvertimeAsync, row);
    }

    [Action]
    public void Delete(OvertimeRequest row)
    {
        // Rows under approval cannot be deleted; every other status passes to the table's delete
        // with the service callback.
        if (row.BizStatus == "Verifing")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeleteOvertimesAsync, row);
    }

    [Action]
    public async Task Submit(OvertimeRequest row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }
        // Submission waits for confirmation; on success the table reloads so the row's status
        // updates, and on failure the service's message is shown.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var result = await Service.SubmitOvertimeAsync(row);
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
    public void View(OvertimeRequest row)
    {
        Table.ViewForm(row);
    }
}

internal class OvertimeForm : FlowFormBase<OvertimeRequest>
{
    /// <summary>
    /// Returns null when no data is bound yet.
    /// </summary>
    protected override string GetFormNo() => Model.Data?.OvertimeNo;

    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;
        Model.AddRow().AddColumn(f => f.OvertimeDate, c => c.Type = Known.FieldType.Date);
        Model.AddRow().AddColumn(f => f.StartTime, c => c.Type = Known.FieldType.DateTime);
        Model.AddRow().AddColumn(f => f.EndTime, c => c.Type = Known.FieldType.DateTime);
        Model.AddRow().AddColumn(f => f.Hours);
        Model.AddRow().AddColumn(f => f.Reason, c => { c.Type = Known.FieldType.TextArea; c.Rows = 3; });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender && Model.IsNew)
        {
            // Only new records are stamped, on first render: JB plus a 14-digit timestamp plus a
            // 100 to 998 suffix makes 19 characters, and applicant fields come from the current
            // user or stay null without one.
            Model.Data.OvertimeNo = $"JB{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            await StateChangedAsync();
        }
    }
}
