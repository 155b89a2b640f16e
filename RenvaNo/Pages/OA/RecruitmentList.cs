/*
 * Lists recruitment requests in a table page and drives their lifecycle. The page loads rows
 * through the OA service and opens RecruitmentForm to create, edit and view them. Edit, delete and
 * submit are each allowed or refused by the row's BizStatus. Every action and the query use the
 * service instance created at page init, so init must run before any of them. For a new record
 * only, the form fills in the number, applicant and time after its first render.
 */
using Known;
using Known.Blazor;
using Known.Entities;
using Known.Extensions;
using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Services.OA;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RenvaNo.Pages.OA;

[Route("/oa/recruitment")]
[Menu("OABG", "招聘申请", "team", 28)]
public class RecruitmentList : BaseTablePage<RecruitmentRequest>
{
    /// <summary>
    /// Assigned in OnInitPageAsync and left at default until then; the query delegate and every
    /// action call through it.
    /// </summary>
    private IOAService Service = default!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();
        // Inline editing is off, so all changes go through the form configured on the next lines.
        Table.EnableEdit = false;
        Table.FormType = typeof(RecruitmentForm);
        Table.Form = new() { Width = 800, SmallLabel = true };
        // The method group is handed to the table, which calls the service for each load with its
        // own paging and filter state.
        Table.OnQuery = Service.QueryRecruitmentsAsync;

        Table.AddColumn(c => c.RecruitNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.PositionName).Width(150);
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.PositionType).Width(70).Template((b, r) => b.Tag(r.PositionType));
        Table.AddColumn(c => c.Headcount).Width(70).Align("center");
        // Only the exact value 紧急 gets the error color; any other urgency, null included, renders
        // with the default color.
        Table.AddColumn(c => c.Urgency).Width(70).Template((b, r) => b.Tag(r.Urgency, r.Urgency == "紧急" ? "error" : "default"));
        // The status name and color come from LeaveStatus, so the status codes here must be ones
        // that class knows.
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        // A null ApplyTime renders as empty text rather than a formatted date.
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    [Action]
    public void New()
    {
        // Starts from an empty entity; RecruitmentForm fills the generated number and applicant
        // fields after it renders.
        Table.NewForm(Service.SaveRecruitmentAsync, new RecruitmentRequest());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Waiting for the first render means the table can host the form. The check matches only
        // when new=1 directly follows the question mark, so ?a=b&new=1 does not open it.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void Edit(RecruitmentRequest row)
    {
        // Only Draft or Fail passes; any other status, null included, gets a warning and no form.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service.SaveRecruitmentAsync, row);
    }

    [Action]
    public void Delete(RecruitmentRequest row)
    {
        // Only Verifing blocks deletion; every other status is passed on to the service.
        if (row.BizStatus == "Verifing")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeleteRecruitmentsAsync, row);
    }

    [Action]
    public async Task Submit(RecruitmentRequest row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }
        // The callback runs after the user confirms. Submit returns once the dialog is shown, so
        // awaiting Submit does not wait for the submission.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var res = await Service.SubmitRecruitmentAsync(row);
            if (res.IsValid)
            {
                UI.Success("提交成功");
                // Refreshes only on success so the row shows its new status; on failure the old
                // data stays and the service message is shown.
                await Table.RefreshAsync();
            }
            else
            {
                UI.Error(res.Message);
            }
        });
    }

    [Action]
    public void View(RecruitmentRequest row)
    {
        Table.ViewForm(row);
    }
}

class RecruitmentForm : FlowFormBase<RecruitmentRequest>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;
        Model.AddRow()
            .AddColumn(f => f.RecruitNo, c => { c.ReadOnly = true; });
        Model.AddRow()
            .AddColumn(f => f.PositionName);
        Model.AddRow()
            .AddColumn(f => f.Headcount);
        Model.AddRow()
            .AddColumn(f => f.PositionType, c =>
            {
                c.Type = FieldType.Combo;
                c.Codes = PositionType.GetCodes();
            });
        Model.AddRow()
            .AddColumn(f => f.Urgency, c =>
            {
                c.Type = FieldType.Combo;
                c.Codes = UrgencyLevel.GetCodes();
            });
        Model.AddRow()
            .AddColumn(f => f.RequiredDate, c => { c.Type = FieldType.Date; });
        Model.AddRow()
            .AddColumn(f => f.SalaryRange);
        Model.AddRow()
            .AddColumn(f => f.JobDescription, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow()
            .AddColumn(f => f.Requirements, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow()
            .AddColumn(f => f.Reason, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow()
            .AddColumn(f => f.Attachments, c => { c.Type = FieldType.File; });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender && Model.IsNew)
        {
            // Builds ZP plus a 14-digit timestamp plus a suffix from Next(100, 999), which gives
            // 100 to 998 because the upper bound is exclusive. That makes 19 characters in all.
            Model.Data.RecruitNo = $"ZP{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100, 999)}";
            // With no current user, ApplyName and ApplyBy stay null.
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // The values are set after rendering, so this extra render is what shows them in the
            // fields.
            await StateChangedAsync();
        }
    }
}
