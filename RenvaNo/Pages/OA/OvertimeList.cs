/*
 * Lists overtime requests in a table page and edits them through a flow form. OnInitPageAsync
 * creates the OA service and then sets the table's query, form type and columns. The row actions
 * pass rows to the table's form or delete helpers together with the service's save, delete or
 * submit calls. Edit, Delete and Submit first check the row's BizStatus string and show a warning
 * instead of acting. OvertimeForm lays out the fields and, for a new record, fills in the number,
 * applicant and apply time after its first render.
 */
using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Services.OA;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RenvaNo.Pages.OA;

/// <summary>
/// 加班申请列表。
/// </summary>
[Route("/oa/overtime")]
[Menu("OABG", "加班申请", "clock-circle", 25)]
public class OvertimeList : BaseTablePage<OvertimeRequest>
{
    private IOAService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        // The service must exist before the table setup below, because OnQuery and the save,
        // delete and submit callbacks bind to methods of this instance.
        Service = await CreateServiceAsync<IOAService>();

        Table.EnableEdit = false;
        Table.FormType = typeof(OvertimeForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryOvertimesAsync;

        Table.AddColumn(c => c.OvertimeNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        // A null date renders as an empty string, and the time of day is dropped.
        Table.AddColumn(c => c.OvertimeDate).Width(100).Template((b, r) => b.Text(r.OvertimeDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.Hours).Width(70).Align("center");
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) =>
            b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
        {
            // If the URI contains ?new=1, the new form opens once, on the first render only.
            if (Navigation.Uri.Contains("?new=1"))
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
        // Only Draft and Fail may be edited; any other value, including null, gets the warning.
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
        // Only Verifing blocks deletion; every other status goes on to the table's delete call.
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
        // The service call runs only after the user confirms. On success the table refreshes so
        // the row shows its new status; otherwise the result's message is shown.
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

class OvertimeForm : FlowFormBase<OvertimeRequest>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;

        Model.AddRow().AddColumn(f => f.OvertimeNo, c => { c.ReadOnly = true; });
        Model.AddRow().AddColumn(f => f.OvertimeDate, c => { c.Type = FieldType.Date; });
        Model.AddRow().AddColumn(f => f.StartTime, c => { c.Type = FieldType.DateTime; });
        Model.AddRow().AddColumn(f => f.EndTime, c => { c.Type = FieldType.DateTime; });
        Model.AddRow().AddColumn(f => f.Hours);
        Model.AddRow().AddColumn(f => f.Reason, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender && Model.IsNew)
        {
            // The number is JB, then a 14-digit local timestamp, then three digits from 100 to 998
            // because Next's upper bound is exclusive, giving 19 characters. StateChangedAsync
            // then re-renders so the filled values appear.
            Model.Data.OvertimeNo = $"JB{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            await StateChangedAsync();
        }
    }
}
