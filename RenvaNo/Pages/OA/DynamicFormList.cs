/*
 * Lists the current user's records for one dynamic form definition, chosen by the route's
 * FormDefId, and opens a dialog hosting DynamicFormDialog for the new, view, edit and submit
 * actions. Initialisation must load FormDef before anything else; when no definition is found, the
 * table gets no columns or query handler and New does nothing. Each dialog closes itself and
 * reloads the table once its action completes, and a URL containing "?new=1" opens a new form on
 * first render.
 */
using AntDesign;
using RenvaNo.Entities;
using RenvaNo.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RenvaNo.Pages.OA;

[Route("/oa/dynamic/{FormDefId}")]
public class DynamicFormList : BaseTablePage<SysFormData>
{
    /// <summary>
    /// Created in OnInitPageAsync; OnQueryAsync and Delete both depend on it.
    /// </summary>
    private IApprovalService Service = null!;
    private SysFormDef? FormDef;

    [Parameter]
    public string FormDefId { get; set; } = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IApprovalService>();

        FormDef = await Service.GetFormDefAsync(FormDefId);
        // Returning here skips all table setup below, so a missing definition leaves the page with
        // an error message and no columns.
        if (FormDef == null)
        {
            UI.Error("表单定义不存在");
            return;
        }

        Table.EnableEdit = false;
        Table.Name = FormDef.Name;
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        // Routed through OnQueryAsync rather than straight to the service so the applicant filter
        // is added to every query.
        Table.OnQuery = OnQueryAsync;

        Table.AddColumn(c => c.FormNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.Title).Width(200);
        Table.AddColumn(c => c.ApplyByName).Width(80);
        Table.AddColumn(c => c.ApplyDept).Width(120);
        // The stored status code is shown as a coloured tag through GetStatusInfo.
        Table.AddColumn(c => c.Status).Width(80).Template((b, r) =>
        {
            var (text, color) = GetStatusInfo(r.Status);
            b.Tag(text, color);
        });
        // A record with no ApplyTime shows an empty cell instead of a formatted date.
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    private Task<PagingResult<SysFormData>> OnQueryAsync(PagingCriteria criteria)
    {
        // Limits rows to records whose applicant matches the current user's UserName; with no
        // current user the filter value is null.
        criteria.SetQuery("ApplyById", Context.CurrentUser?.UserName);
        return Service.QueryFormDataByFormDefAsync(FormDefId, criteria);
    }

    [Action]
    public void New()
    {
        if (FormDef == null)
            return;

        var userName = Context.CurrentUser?.Name;
        // "FM" plus a 14-digit timestamp to the second plus a random three-digit number gives a
        // 19-character form number.
        var formNo = $"FM{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
        // The record is only built here, not saved; the "new" mode passed to the dialog decides
        // what happens to it.
        var formData = new SysFormData
        {
            FormDefId = FormDefId,
            FormNo = formNo,
            Status = "Draft",
            Title = $"{FormDef.Name}-{userName}({formNo})",
            ApplyById = Context.CurrentUser?.UserName,
            ApplyByName = userName,
            ApplyTime = DateTime.Now
        };
        ShowDynamicFormDialog("新建表单", formData, "new");
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (firstRender)
        {
            // A plain substring test on the whole URI, so it matches only when "new=1" directly
            // follows the "?", that is, as the first query parameter.
            if (Navigation.Uri.Contains("?new=1"))
            {
                New();
            }
        }
    }

    [Action]
    public void View(SysFormData row)
    {
        // No mode is passed, unlike the "new" and "edit" modes of the other actions.
        ShowDynamicFormDialog("查看表单", row, null);
    }

    [Action]
    public void Edit(SysFormData row)
    {
        // Only Draft and Rejected records may be changed; every other status is refused with a
        // warning.
        if (row.Status != "Draft" && row.Status != "Rejected")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        ShowDynamicFormDialog("编辑表单", row, "edit");
    }

    [Action]
    public async Task Delete(SysFormData row)
    {
        // Only Approving blocks deletion; every other status goes on to the table's delete with
        // its confirmation.
        if (row.Status == "Approving")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeleteFormDataAsync, row);
    }

    [Action]
    public void Submit(SysFormData row)
    {
        if (row.Status != "Draft" && row.Status != "Rejected")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }
        // Opens the same "edit" dialog as Edit under a different title, with the same
        // Draft/Rejected rule.
        ShowDynamicFormDialog("提交表单", row, "edit");
    }

    private void ShowDynamicFormDialog(string title, SysFormData formData, string? mode)
    {
        var dialog = new DialogModel { Title = title, Width = 800 };
        // The callback captures the dialog variable so it can close this dialog before reloading
        // the table.
        dialog.Content = b => b.Component<DynamicFormDialog>()
            .Set(c => c.FormDef, FormDef!)
            .Set(c => c.FormData, formData)
            .Set(c => c.Mode, mode)
            .Set(c => c.OnActionCompleted, EventCallback.Factory.Create(this, async () =>
            {
                await dialog.CloseAsync();
                await Table.RefreshAsync();
            }))
            .Build();

        UI.ShowDialog(dialog);
    }

    /// <summary>
    /// Unknown codes are shown as the raw code with the default colour.
    /// </summary>
    private static (string text, string color) GetStatusInfo(string status) => status switch
    {
        "Draft" => ("草稿", "default"),
        "Approving" => ("审批中", "processing"),
        "Passed" => ("已通过", "success"),
        "Rejected" => ("已退回", "error"),
        "Revoked" => ("已撤回", "warning"),
        "Terminated" => ("已终止", "default"),
        _ => (status, "default")
    };
}
