/*
 * Shows the records of a dynamic form definition that the user picks. On init it loads the enabled
 * definitions, keeps those with no page URL, and places a selector above the table. Choosing a
 * definition sets SelectedFormDefId and CurrentFormDef, which the query and the actions then read.
 * The query returns nothing until a form is chosen and otherwise limits rows to the current user.
 * New, View, Edit and Submit each open a DynamicFormDialog, and when the dialog finishes it closes
 * and the table reloads.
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
/// 表单数据列表页（按表单类型过滤）。
/// </summary>
[Route("/oa/formdata")]
[Menu("OABG", "表单数据", "form", 11)]
public class SysFormDataList : BaseTablePage<SysFormData>
{
    private IApprovalService Service = null!;
    private List<SysFormDef> FormDefs = [];
    /// <summary>
    /// Null until a definition is picked in the selector; New refuses to run while it is null.
    /// </summary>
    private SysFormDef? CurrentFormDef;
    /// <summary>
    /// Holds the selected definition Id; it is the key that both the query and new records use.
    /// </summary>
    private string? SelectedFormDefId;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IApprovalService>();

        var defs = await Service.GetEnabledFormDefsAsync();
        // Definitions that carry a PageUrl are dropped, so only those without one appear in the
        // selector.
        FormDefs = [.. defs.Where(f => string.IsNullOrWhiteSpace(f.PageUrl))];

        Table.EnableEdit = false;
        Table.Name = "表单数据";
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = OnQueryAsync;

        // 顶部添加表单类型选择器
        Table.TopTemplate = b =>
        {
            b.Div().Style("padding:8px 0;display:flex;align-items:center;gap:8px;")
             .Child(() =>
             {
                 b.Span().Style("margin-right:8px;").Child("选择表单：");
                 b.Component<AntSelectCode>()
                  .Set(c => c.DataSource, FormDefs?.Select(d => new CodeInfo(d.Id, d.Name))?.ToList())
                  .Set(c => c.Value, SelectedFormDefId)
                  .Set(c => c.OnSelectedItemChanged, EventCallback.Factory.Create<CodeInfo>(this, item =>
                  {
                      SelectedFormDefId = item?.Code;
                      CurrentFormDef = FormDefs?.FirstOrDefault(d => d.Id == SelectedFormDefId);
                      // If no loaded definition matches the chosen code, the table keeps its
                      // previous name and rows.
                      if (CurrentFormDef != null)
                      {
                          Table.Name = CurrentFormDef.Name;
                          Table.RefreshAsync();
                      }
                  }))
                  .Set(c => c.Placeholder, "请选择表单")
                  .Set(c => c.Style, "width:240px")
                  .Build();
             });
        };

        Table.AddColumn(c => c.FormNo, false).Width(130).Fixed("left");
        Table.AddColumn(c => c.Title, false).Width(200);
        Table.AddColumn(c => c.ApplyByName, false).Width(80);
        Table.AddColumn(c => c.ApplyDept, false).Width(120);
        Table.AddColumn(c => c.Status, false).Width(80)
            .Template((b, r) => { var (text, color) = GetStatusInfo(r.Status); b.Tag(text, color); });
        Table.AddColumn(c => c.ApplyTime, false).Width(150)
            .Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    private Task<PagingResult<SysFormData>> OnQueryAsync(PagingCriteria criteria)
    {
        // With nothing chosen, an empty PagingResult is returned without calling the service, so
        // the table starts empty.
        if (string.IsNullOrWhiteSpace(SelectedFormDefId))
        {
            return Task.FromResult(new PagingResult<SysFormData>());
        }
        // Restricts rows to the signed-in user's UserName, the same value New stores in ApplyById.
        criteria.SetQuery("ApplyById", Context.CurrentUser?.UserName);
        return Service.QueryFormDataByFormDefAsync(SelectedFormDefId, criteria);
    }

    [Action]
    public void New()
    {
        if (CurrentFormDef == null)
        {
            UI.Warning("请先选择表单");
            return;
        }
        var userName = Context.CurrentUser?.Name;
        // FM, then the 14-digit timestamp, then a random 100–998, giving a 19-character number.
        var formNo = $"FM{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
        // The record starts as Draft under the selected definition. Its title reads
        // DefinitionName-UserName(FormNo).
        var formData = new SysFormData
        {
            FormDefId = SelectedFormDefId,
            FormNo = formNo,
            Status = "Draft",
            Title = $"{CurrentFormDef.Name}-{userName}({formNo})",
            ApplyById = Context.CurrentUser?.UserName,
            ApplyByName = userName,
            ApplyTime = DateTime.Now
        };
        ShowDynamicFormDialog("新建表单", formData, "new");
    }

    [Action]
    public void View(SysFormData row)
    {
        // A null mode is passed for viewing, while new and edit pass "new" and "edit".
        ShowDynamicFormDialog("查看表单", row, mode: null);
    }

    [Action]
    public void Edit(SysFormData row)
    {
        // This page uses Draft and Rejected as its editable statuses, unlike the Fail status
        // checked on the OA pages.
        if (row.Status != "Draft" && row.Status != "Rejected")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        ShowDynamicFormDialog("编辑表单", row, mode: "edit");
    }

    [Action]
    public async Task Delete(SysFormData row)
    {
        // Only Approving rows are blocked; the table's delete flow handles the rest.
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
        // Submission is not done here; the dialog is opened in edit mode, and saving or submitting
        // is left to it.
        ShowDynamicFormDialog("提交表单", row, mode: "edit");
    }

    private void ShowDynamicFormDialog(string title, SysFormData formData, string? mode)
    {
        // CurrentFormDef takes priority when set, and the row's own FormDefId is only a fallback.
        // If neither resolves, no dialog opens and the user gets no message.
        var def = CurrentFormDef ?? FormDefs?.FirstOrDefault(d => d.Id == formData.FormDefId);
        if (def == null)
        {
            return;
        }
        var dialog = new DialogModel { Title = title, Width = 800 };
        dialog.Content = b =>
        {
            b.Component<DynamicFormDialog>()
                .Set(c => c.FormDef, def)
                .Set(c => c.FormData, formData)
                .Set(c => c.Mode, mode)
                .Set(c => c.OnActionCompleted, EventCallback.Factory.Create(this, async () =>
                {
                    // Closes the dialog, then reloads the table so any change the dialog made is
                    // shown.
                    await dialog.CloseAsync();
                    await Table.RefreshAsync();
                }))
                .Build();
        };
        UI.ShowDialog(dialog);
    }

    /// <summary>
    /// Maps a status code to a label and a tag color. An unknown code is shown as itself with the
    /// default color.
    /// </summary>
    private static (string, string) GetStatusInfo(string? status) => status switch
    {
        "Draft" => ("草稿", "default"),
        "Approving" => ("审批中", "processing"),
        "Passed" => ("已通过", "success"),
        "Rejected" => ("已退回", "error"),
        "Revoked" => ("已撤回", "warning"),
        "Terminated" => ("已终止", "default"),
        _ => (status!, "default")
    };
}
