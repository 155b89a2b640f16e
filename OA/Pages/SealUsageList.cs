/*
 * Lists seal-use requests in a read-only table that is filled by the OA service, and sends each
 * row action to that service. New and Edit open SealUsageForm with SaveSealAsync. Delete and
 * Submit call the service. Each action first checks BizStatus: only Draft or Fail rows can be
 * edited or submitted, and Verifing rows cannot be deleted. Opening the page with ?new=1 in its
 * URL starts a new request once the page has rendered.
 */
using OA.Entities;
using OA.Services;
using Known;
using Known.Blazor;
using Known.Extensions;

namespace OA.Pages;

/// <summary>
/// 用印申请列表页。
/// </summary>
[Route("/oa/seal")]
[Menu("OABG", "用印申请", "safety", 24)]
public class SealUsageList : BaseTablePage<SealUsageRequest>
{
    private IOAService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        // Created before OnQuery and the actions bind its method groups, so those delegates point
        // at this instance.
        Service = await CreateServiceAsync<IOAService>();

        Table.EnableEdit = false;
        Table.FormType = typeof(SealUsageForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QuerySealsAsync;
        Table.AddColumn(c => c.SealNo, false).Width(130).Fixed("left");
        Table.AddColumn(c => c.ApplyName, false).Width(80);
        Table.AddColumn(c => c.Department, false).Width(120);
        Table.AddColumn(c => c.SealType, false).Width(80)
            .Template((b, r) => b.Tag(r.SealType));
        Table.AddColumn(c => c.FileName, false).Width(150);
        Table.AddColumn(c => c.SealCount, false).Width(70).Align("center");
        Table.AddColumn(c => c.BizStatus, false).Width(80)
            .Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime, false).Width(150)
            .Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Checked only on the first render, so later re-renders do not reopen the form. The test
        // is a plain substring match on the URL.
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
        // Any status other than Draft or Fail, null included, is refused with a warning and no
        // form opens.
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
        // Only Verifing blocks deletion; every other status reaches the table's delete flow.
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
        // The service call runs only after the user confirms. On success the table reloads to show
        // the new status; otherwise the service's message is shown and the table is left
        // unchanged.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var result = await Service.SubmitSealAsync(row);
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
    public void View(SealUsageRequest row)
    {
        Table.ViewForm(row);
    }
}
