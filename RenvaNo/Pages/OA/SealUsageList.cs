/*
 * Lists seal usage requests in a table page and moves them through draft, approval and deletion.
 * The page reads rows through the OA service's seal methods and opens SealUsageForm to create,
 * edit or view them. BizStatus decides which actions a row accepts. The service instance comes
 * from page init, which must run before any action. A new form generates its number and applicant
 * data after the first render.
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

[Route("/oa/seal")]
[Menu("OABG", "用印申请", "safety", 24)]
public class SealUsageList : BaseTablePage<SealUsageRequest>
{
    /// <summary>
    /// Set in OnInitPageAsync; the query delegate and all actions rely on it being assigned.
    /// </summary>
    private IOAService Service = default!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();
        Table.EnableEdit = false;
        Table.FormType = typeof(SealUsageForm);
        Table.Form = new() { Width = 800, SmallLabel = true };
        // The table calls this for every load, passing its own paging and filter state to the
        // service.
        Table.OnQuery = Service.QuerySealsAsync;

        Table.AddColumn(c => c.SealNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.SealType).Width(80).Template((b, r) => b.Tag(r.SealType));
        Table.AddColumn(c => c.FileName).Width(150);
        Table.AddColumn(c => c.SealCount).Width(70).Align("center");
        // Status text and color come from LeaveStatus, so seal rows share that class's status
        // codes.
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Runs once, after the first render, so the form has a table to open from. It matches only
        // when new=1 is the first query parameter.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void New()
    {
        Table.NewForm(Service.SaveSealAsync, new SealUsageRequest());
    }

    [Action]
    public void Edit(SealUsageRequest row)
    {
        // Only Draft or Fail rows can be edited; any other value, null included, is refused with a
        // warning.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service.SaveSealAsync, row);
    }

    [Action]
    public void Delete(SealUsageRequest row)
    {
        // Only Verifing blocks deletion; rows in any other status reach the service delete.
        if (row.BizStatus == "Verifing")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeleteSealsAsync, row);
    }

    [Action]
    public async Task Submit(SealUsageRequest row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }
        // Submission happens inside the confirm callback, after Submit has already returned.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var res = await Service.SubmitSealAsync(row);
            if (res.IsValid)
            {
                UI.Success("提交成功");
                // Reloads only after a valid result so the row shows its changed status; otherwise
                // the service message is shown as an error.
                await Table.RefreshAsync();
            }
            else
            {
                UI.Error(res.Message);
            }
        });
    }

    [Action]
    public void View(SealUsageRequest row)
    {
        Table.ViewForm(row);
    }
}

class SealUsageForm : FlowFormBase<SealUsageRequest>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;
        Model.AddRow()
            .AddColumn(f => f.SealNo, c => { c.ReadOnly = true; });
        Model.AddRow()
            .AddColumn(f => f.SealType, c =>
            {
                c.Type = FieldType.Combo;
                c.Codes = SealType.GetCodes();
            });
        Model.AddRow()
            .AddColumn(f => f.FileName);
        Model.AddRow()
            .AddColumn(f => f.SealCount);
        Model.AddRow()
            .AddColumn(f => f.Purpose, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender && Model.IsNew)
        {
            // Uses prefix YY, a 14-digit timestamp and a suffix of 100 to 998, since Next excludes
            // 999. That gives 19 characters.
            Model.Data.SealNo = $"YY{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // The fields are filled after rendering, so this re-render is needed to display them.
            await StateChangedAsync();
        }
    }
}
