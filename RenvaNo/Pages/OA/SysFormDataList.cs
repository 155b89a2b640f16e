/*
 * Lists the current user's form data for whichever form definition is picked in a selector above
 * the table. Enabled definitions are loaded once on init. Until one is chosen, queries return an
 * empty page without calling the service. SelectedFormDefId and CurrentFormDef are set together
 * when a definition is picked, and every action reads them. New, View, Edit and Submit all open
 * DynamicFormDialog with a mode string. When the dialog reports completion, it closes and the
 * table reloads.
 */
using RenvaNo.Entities;
using RenvaNo.Services;
using Known;
using Known.Blazor;
using Known.Components;
using Known.Extensions;
using Microsoft.AspNetCore.Components;

namespace RenvaNo.Pages.OA;

/// <summary>
/// 表单数据列表页面。
/// 入口: /oa/formdata
/// </summary>
[Route("/oa/formdata")]
[Menu("OABG", "表单数据", "form", 11)]
public class SysFormDataList : BaseTablePage<SysFormData>
{
    /// <summary>
    /// Service is assigned in OnInitPageAsync, so actions depend on init having run.
    /// </summary>
    private IApprovalService Service = null!;
    private List<SysFormDef> FormDefs = null!;
    /// <summary>
    /// CurrentFormDef is the definition matching SelectedFormDefId. It is null when nothing is
    /// picked or the id is not in FormDefs.
    /// </summary>
    private SysFormDef? CurrentFormDef;
    private string? SelectedFormDefId;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IApprovalService>();
        FormDefs = await Service.GetEnabledFormDefsAsync();

        Table.EnableEdit = false;
        Table.Name = "表单数据";
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = OnQueryAsync;
        // The selector lists each enabled definition as a (Id, Name) option.
        Table.TopTemplate = b =>
        {
            b.Div().Style("padding:8px 0;display:flex;align-items:center;gap:8px;")
             .Child(() =>
             {
                 b.Span().Style("margin-right:8px;").Child("选择表单：");
                 b.Component<AntSelectCode>()
                  .Set(c => c.DataSource, FormDefs?.Select(d => new CodeInfo(d.Id, d.Name)).ToList())
                  .Set(c => c.Value, SelectedFormDefId)
                  .Set(c => c.OnSelectedItemChanged, EventCallback.Factory.Create<CodeInfo>(this, item =>
                  {
                      // Clearing the selection makes both fields null. In that case the table name
                      // stays as it was and no refresh happens.
                      SelectedFormDefId = item?.Code;
                      CurrentFormDef = FormDefs?.FirstOrDefault(d => d.Id == SelectedFormDefId);
                      if (CurrentFormDef != null)
                      {
                          Table.Name = CurrentFormDef.Name;
                          // The refresh is not awaited, so the handler returns before the reload
                          // finishes.
                          _ = Table.RefreshAsync();
                      }
                  }))
                  .Set(c => c.Placeholder, "请选择表单")
                  .Set(c => c.Style, "width:240px")
                  .Build();
             });
        };

        Table.AddColumn(c => c.FormNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.Title).Width(200);
        Table.AddColumn(c => c.ApplyByName).Width(80);
        Table.AddColumn(c => c.ApplyDept).Width(120);
        Table.AddColumn(c => c.Status).Width(80).Template((b, r) =>
        {
            // The status text and tag color come from GetStatusInfo.
            var (text, color) = GetStatusInfo(r.Status);
            b.Tag(text, color);
        });
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    private Task<PagingResult<SysFormData>> OnQueryAsync(PagingCriteria criteria)
    {
        // With no form picked, an empty PagingResult is returned and the service is not called.
        if (string.IsNullOrWhiteSpace(SelectedFormDefId))
            return Task.FromResult(new PagingResult<SysFormData>());

        // Results are limited to rows whose ApplyById is the current user name. If no user is set,
        // null is passed.
        criteria.SetQuery("ApplyById", Context.CurrentUser?.UserName);
        return Service.QueryFormDataByFormDefAsync(SelectedFormDefId, criteria);
    }

    /// <summary>
    /// 新建表单草稿，弹出动态表单对话框。
    /// </summary>
    [Action]
    public void New()
    {
        // A new draft needs a chosen definition, because the dialog and FormDefId come from it.
        if (CurrentFormDef == null)
        {
            UI.Warning("请先选择表单");
            return;
        }
        var applyName = Context.CurrentUser?.Name;
        // The number is "FM", then a 14-digit local timestamp, then a random number from 100 to
        // 998 (the upper bound of Next is exclusive). That gives 19 characters.
        var formNo = $"FM{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100, 999)}";
        var formData = new SysFormData
        {
            FormDefId = SelectedFormDefId!,
            FormNo = formNo,
            Status = "Draft",
            Title = $"{CurrentFormDef.Name}-{applyName}({formNo})",
            ApplyById = Context.CurrentUser?.UserName,
            ApplyByName = applyName,
            ApplyTime = DateTime.Now,
        };
        ShowDynamicFormDialog("新建表单", formData, "new");
    }

    /// <summary>
    /// 查看表单数据详情。
    /// </summary>
    [Action]
    public void View(SysFormData row)
    {
        // A null mode opens the dialog without edit behaviour.
        ShowDynamicFormDialog("查看表单", row, null);
    }

    /// <summary>
    /// 编辑表单数据。
    /// </summary>
    [Action]
    public void Edit(SysFormData row)
    {
        // Only "Draft" and "Rejected" rows can be reopened for editing. Any other status only
        // shows a warning.
        if (row.Status != "Draft" && row.Status != "Rejected")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        ShowDynamicFormDialog("编辑表单", row, "edit");
    }

    /// <summary>
    /// 删除表单数据。
    /// </summary>
    [Action]
    public async Task Delete(SysFormData row)
    {
        // Only "Approving" blocks deletion. Rows in every other status go to Table.Delete.
        if (row.Status == "Approving")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeleteFormDataAsync, row);
    }

    /// <summary>
    /// 提交审批（编辑态下的操作按钮）。
    /// </summary>
    [Action]
    public void Submit(SysFormData row)
    {
        if (row.Status != "Draft" && row.Status != "Rejected")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }
        // Submit opens the same "edit" dialog as Edit, after the same status check.
        ShowDynamicFormDialog("提交表单", row, "edit");
    }

    private void ShowDynamicFormDialog(string title, SysFormData formData, string? mode)
    {
        // The selected definition wins. The row's FormDefId is the fallback, looked up in
        // FormDefs. If neither gives a definition, the method returns without showing anything.
        var def = CurrentFormDef ?? FormDefs?.FirstOrDefault(d => d.Id == formData.FormDefId);
        if (def == null) return;

        var dialog = new DialogModel { Title = title, Width = 800 };
        dialog.Content = b =>
        {
            b.Component<DynamicFormDialog>()
             .Set(c => c.FormDef, def)
             .Set(c => c.FormData, formData)
             .Set(c => c.Mode, mode)
             .Set(c => c.OnActionCompleted, EventCallback.Factory.Create(this, async () =>
             {
                 await dialog.CloseAsync();
                 await Table.RefreshAsync();
             }))
             .Build();
        };
        UI.ShowDialog(dialog);
    }

    /// <summary>
    /// Known statuses map to Chinese labels and tag colors. Any other value shows its raw text with
    /// "default", and null gives null text.
    /// </summary>
    private static (string? text, string color) GetStatusInfo(string? status) => status switch
    {
        "Draft" => ("草稿", "default"),
        "Approving" => ("审批中", "processing"),
        "Passed" => ("已通过", "success"),
        "Rejected" => ("已退回", "error"),
        "Revoked" => ("已撤回", "warning"),
        "Terminated" => ("已终止", "default"),
        _ => (status, "default"),
    };
}
