/*
 * Lists recruitment requests, showing position, headcount, urgency and approval status, and lets
 * users create, edit, delete, submit and view them. RecruitmentList obtains the service in
 * OnInitPageAsync and hands its query and save delegates to the table. Its row actions check
 * BizStatus before calling the service: Draft or Fail for edit and submit, anything but Verifing
 * for delete. RecruitmentForm defines the fields, with radio lists for position type and urgency
 * and text areas for descriptions. After the first render of a new record, it sets a generated
 * number and the current user as applicant.
 */
using Known.Blazor;
using Known.Constants;
using Known.Entities;
using Known.Extensions;
using Known.Mails;
using Known.Pages;
using Known.WorkFlows;

namespace OA.Pages;

[Route("/oa/recruitment")]
[Menu("OABG", "招聘申请", "team", 28)]
public class RecruitmentList : BaseTablePage<RecruitmentRequest>
{
    /// <summary>
    /// Set in OnInitPageAsync; New, Edit, Delete and Submit all dereference it.
    /// </summary>
    private OA.Services.IOAService Service = null!;
    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<OA.Services.IOAService>();

        // Editing happens only in RecruitmentForm, opened 800 wide with small labels.
        Table.EnableEdit = false;
        Table.FormType = typeof(RecruitmentForm);
        Table.Form = new() { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryRecruitmentsAsync;

        Table.AddColumn(c => c.RecruitNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.PositionName).Width(150);
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.PositionType).Width(70).Template((b, r) => b.Tag(r.PositionType));
        Table.AddColumn(c => c.Headcount).Width(70).Align("center");
        // A row whose Urgency is exactly 紧急 gets an error-coloured tag; every other value, null
        // included, gets the default colour.
        Table.AddColumn(c => c.Urgency).Width(70).Template((b, r) => b.Tag(r.Urgency, r.Urgency == "紧急" ? "error" : "default"));
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        // Formats ApplyTime as date plus hours and minutes, and shows an empty string when it is
        // null.
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    [Action]
    public void New()
    {
        Table.NewForm(Service.SaveRecruitmentAsync, new RecruitmentRequest());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // A link such as /oa/recruitment?new=1 opens the blank form once; later renders do not
        // reopen it.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void Edit(RecruitmentRequest row)
    {
        // Editing is refused unless the row is still Draft or came back as Fail.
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
        // A request under approval cannot be deleted; any other status is deleted through the
        // table's delete flow.
        if (row.BizStatus == "Verifing") { UI.Warning("审批中的单据不能删除"); return; }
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
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            // Submits the row as loaded in the table; the table is reloaded only when the result
            // is valid.
            var res = await Service.SubmitRecruitmentAsync(row);
            if (res.IsValid) { UI.Success("提交成功"); await Table.RefreshAsync(); }
            else UI.Error(res.Message);
        });
    }

    [Action]
    public void View(RecruitmentRequest row) => Table.ViewForm(row);
}

class RecruitmentForm : FlowFormBase<RecruitmentRequest>
{
    protected override string? GetFormNo() => Model.Data?.RecruitNo;
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;
        Model.AddRow().AddColumn(f => f.PositionName);
        Model.AddRow().AddColumn(f => f.Headcount);
        // The radio options come from PositionType.GetCodes, and Urgency below takes its options
        // from UrgencyLevel.
        Model.AddRow().AddColumn(f => f.PositionType, c => { c.Type = FieldType.RadioList; c.Codes = PositionType.GetCodes(); });
        Model.AddRow().AddColumn(f => f.Urgency, c => { c.Type = FieldType.RadioList; c.Codes = UrgencyLevel.GetCodes(); });
        Model.AddRow().AddColumn(f => f.RequiredDate, c => { c.Type = FieldType.Date; });
        Model.AddRow().AddColumn(f => f.SalaryRange);
        Model.AddRow().AddColumn(f => f.JobDescription, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow().AddColumn(f => f.Requirements, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow().AddColumn(f => f.Reason, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow().AddColumn(f => f.Attachments, c => { c.Type = FieldType.File; });
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender && Model.IsNew)
        {
            // ZP plus 14 digits of local time plus a value from 100 to 998 gives a 19-character
            // number. Because it is set after the first render, StateChangedAsync below is needed
            // for it to appear.
            Model.Data!.RecruitNo = $"ZP{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            await StateChangedAsync();
        }
    }
}
