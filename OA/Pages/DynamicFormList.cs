/*
 * Lists the current user's records for one dynamic form definition and opens each record in a
 * DynamicFormDialog. The definition is chosen by the FormDefId route segment and loaded once
 * during initialization. If the definition is not found, an error appears, the table gets no
 * columns or query, and New does nothing. Status is a plain string here and GetStatusInfo maps it
 * to a label and tag color. Every dialog reports completion through a callback that closes it and
 * reloads the table.
 */
using Microsoft.AspNetCore.Components;
using Known;
using Known.Blazor;
using Known.Extensions;
using OA.Entities;
using OA.Services;

namespace OA.Pages;

[Route("/oa/dynamic/{FormDefId}")]
public class DynamicFormList : BaseTablePage<SysFormData>
{
    private IApprovalService? Service;
    /// <summary>
    /// Loaded from FormDefId during initialization; null when no definition matches, which New
    /// checks before building a record.
    /// </summary>
    private SysFormDef? FormDef;

    [Parameter]
    public string? FormDefId { get; set; }

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IApprovalService>();
        FormDef = await Service.GetFormDefAsync(FormDefId);
        if (FormDef == null)
        {
            UI.Error("表单定义不存在");
            // Returning here leaves the table without a query or columns.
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
        Table.AddColumn(c => c.Status).Width(80).Template((b, r) =>
        {
            var (text, color) = GetStatusInfo(r.Status);
            b.Tag(text, color);
        });
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    private Task<PagingResult<SysFormData>> OnQueryAsync(PagingCriteria criteria)
    {
        // Each query is narrowed to the current user's UserName as ApplyById; without a signed-in
        // user the value passed is null.
        criteria.SetQuery("ApplyById", Context.CurrentUser?.UserName);
        return Service!.QueryFormDataByFormDefAsync(FormDefId, criteria);
    }

    [Action]
    public void New()
    {
        if (FormDef == null) return;

        var userName = Context.CurrentUser?.Name;
        // For example "FM" plus a 14-digit timestamp plus 100 to 998, giving 19 characters.
        var formNo = $"FM{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100, 999)}";

        // The title joins the definition name, the user's display name and the number, for example
        // "{Name}-{user}(FM…)".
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
        // 如果 URL 带有 ?new=1，则自动打开新建表单
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void View(SysFormData row)
    {
        // A null mode opens the dialog for viewing; New and Edit pass "new" and "edit" instead.
        ShowDynamicFormDialog("查看表单", row, null);
    }

    [Action]
    public void Edit(SysFormData row)
    {
        // Status is compared as a string here: only "Draft" and "Rejected" records can be edited.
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
        // Only "Approving" records are blocked; every other status can be deleted.
        if (row.Status == "Approving")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }

        Table.Delete(Service!.DeleteFormDataAsync, row);
    }

    private void ShowDynamicFormDialog(string title, SysFormData formData, string? mode)
    {
        var dialog = new DialogModel
        {
            Title = title,
            Width = 800
        };

        // Content is set after the dialog is created because the completion callback captures
        // dialog to close it. It closes the dialog first and then reloads the table.
        dialog.Content = b => b.Component<DynamicFormDialog>()
            .Set(c => c.FormDef, FormDef)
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

    private static (string text, string color) GetStatusInfo(string? status)
    {
        // An unknown status shows its raw text with the default color, and a null status passes
        // null as the tag text.
        return status switch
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
}
