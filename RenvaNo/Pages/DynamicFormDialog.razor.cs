/*
 * Shows one schema-driven form record so it can be viewed, edited or approved, along with its
 * approval flow. On init it parses the definition's schema into fields, deserializes the saved
 * JSON into a dictionary and turns checklist values into string arrays. It then builds form rows,
 * either as a grid by Row and Column or one field per row by Order, and loads the flow steps. Mode
 * decides the rest: "edit" and "new" give an editable form with draft and submit buttons, and
 * "approve" adds a comment box with pass and reject buttons. The model's dictionary is the shared
 * state that checklist templates read and that save and submit serialize back into FormData.Data.
 */
using System.Linq.Expressions;
using System.Text.Json;
using RenvaNo.Entities;
using RenvaNo.Models;
using RenvaNo.Services;
using RenvaNo.WorkFlows;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Known;
using Known.Blazor;
using Known.Extensions;
using Known.Components;

namespace RenvaNo.Pages;

public class DynamicFormDialog : BaseComponent
{
    private IApprovalService Service { get; set; } = null!;
    private List<FormFieldSchema> Fields { get; set; } = null!;
    private FormModel<Dictionary<string, object>> FormModel { get; set; } = null!;
    /// <summary>
    /// Stays null when neither FormData.FlowId nor FormDef.Id is set, and BuildRender then skips
    /// the flow panel.
    /// </summary>
    private List<FlowProcessStep> FlowSteps { get; set; } = null!;
    /// <summary>
    /// Bound to the approval text area and sent as the task comment on pass or reject; reject
    /// refuses to proceed while it is blank.
    /// </summary>
    private string? ApproveComment;

    [Parameter] public SysFormDef FormDef { get; set; } = null!;
    [Parameter] public SysFormData FormData { get; set; } = null!;
    [Parameter] public string? Mode { get; set; }
    [Parameter] public string? TaskId { get; set; }
    [Parameter] public string? FlowId { get; set; }
    [Parameter] public EventCallback OnActionCompleted { get; set; }

    /// <summary>
    /// Returns the model built in OnInitAsync, so callers get null before initialization has run.
    /// </summary>
    public FormModel<Dictionary<string, object>> GetModel()
    {
        return FormModel;
    }

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();

        Service = await CreateServiceAsync<IApprovalService>();
        Fields = FormFieldSchemaHelper.Parse(FormDef?.Schema);

        // Values are built and normalized before the model is created, so checklist fields bind to
        // string arrays from the first render.
        var values = BuildValues();
        NormalizeCheckListValues(values);

        FormModel = new FormModel<Dictionary<string, object>>(this)
        {
            Data = values,
            IsView = Mode != "edit" && Mode != "new",
            Info = new FormInfo { SmallLabel = true }
        };

        if (Fields != null)
        {
            // The grid path is taken when any field has Column or Row above 1, or when fields use
            // more than one distinct row number. Example: three fields all at Row 1, Column 1 give
            // false and fall to the Order-based path; give one Column 2 and all are grouped by
            // row. An empty list gives false.
            bool hasLayout = Fields.Any(f => f.Column > 1 || f.Row > 1 ||
                Fields.Select(x => x.Row).Distinct().Count() > 1);

            if (hasLayout)
            {
                // Each distinct row number becomes one form row in ascending order; inside it
                // fields sort by Column, and Order only breaks ties between equal columns.
                var rowGroups = Fields.Select(f => f.Row).Distinct().OrderBy(r => r);
                foreach (var rowNo in rowGroups)
                {
                    var rowFields = Fields.Where(f => f.Row == rowNo)
                        .OrderBy(f => f.Column)
                        .ThenBy(f => f.Order)
                        .Select(f =>
                        {
                            var c = new ColumnInfo
                            {
                                Id = f.Id,
                                Name = f.Label,
                                Type = GetFieldType(f.Type),
                                Required = f.Required,
                                Placeholder = f.Placeholder
                            };
                            // A Span of zero or less leaves it null so the form uses its default
                            // width; Rows is raised to at least 1, so 0 or a negative value
                            // becomes 1 before the uint cast.
                            c.Span = f.Span > 0 ? f.Span : null;
                            c.Rows = (uint)Math.Max(1, f.Rows);
                            c.Codes = f.GetOptionCodes();
                            return c;
                        }).ToArray();
                    // All columns of this row number are added together to one new form row.
                    FormModel.AddRow(null).AddColumn(rowFields);
                }
            }
            else
            {
                // Without a grid each field gets a row of its own, sorted by Order.
                foreach (var field in Fields.OrderBy(f => f.Order))
                {
                    var c = new ColumnInfo
                    {
                        Id = field.Id,
                        Name = field.Label,
                        Type = GetFieldType(field.Type),
                        Required = field.Required,
                        Placeholder = field.Placeholder
                    };
                    c.Span = field.Span > 0 ? field.Span : null;
                    c.Rows = (uint)Math.Max(1, field.Rows);
                    c.Codes = field.GetOptionCodes();
                    FormModel.AddRow(null).AddColumn(c);
                }
            }
        }
        // Must run after the rows are added, because it walks model.Rows to find the checklist
        // columns.
        SetCheckListTemplates(FormModel, Mode != "edit" && Mode != "new");

        // A FlowId on the data record takes priority and loads the flow process; otherwise the
        // step list is loaded by the definition's Id.
        if (!string.IsNullOrWhiteSpace(FormData?.FlowId))
        {
            FlowSteps = await Service.GetFlowProcessAsync(FormData.FlowId);
        }
        else if (FormDef?.Id != null)
        {
            FlowSteps = await Service.GetFlowDefStepsAsync(FormDef.Id);
        }
    }

    // CheckList 控件的值从 JSON 反序列化后可能是数组类型的 JsonElement 或 string
    // 需要包装成 string[] 才能正确绑定到 CheckboxGroup
    private void NormalizeCheckListValues(Dictionary<string, object>? values)
    {
        if (Fields == null || values == null) return;

        var checkListFields = Fields.Where(f => f.Type == "CheckList");
        foreach (var field in checkListFields)
        {
            // Missing or null values are left alone. A JSON array becomes a string array of its
            // elements; a plain string becomes a one-element array, so "A" becomes ["A"]. Any
            // other value is kept as it is.
            if (values.TryGetValue(field.Id, out var val) && val != null)
            {
                if (val is JsonElement je && je.ValueKind == JsonValueKind.Array)
                {
                    values[field.Id] = je.EnumerateArray().Select(e => e.GetString()!).ToArray();
                }
                else if (val is string s)
                {
                    values[field.Id] = new[] { s };
                }
            }
        }
    }

    // CheckList 字段默认在只读模式渲染为纯文本，这里设置编辑器模板让 FormItem 渲染 CheckboxGroup
    private void SetCheckListTemplates(FormModel<Dictionary<string, object>> model, bool isView)
    {
        if (Fields == null) return;

        // Ids of checklist fields; with none, no template is set and the method returns.
        var checkFields = Fields.Where(f => f.Type == "CheckList").Select(f => f.Id).ToHashSet();
        if (checkFields.Count == 0) return;

        foreach (var row in model.Rows)
        {
            foreach (var field in row.Fields)
            {
                if (!checkFields.Contains(field.Column.Id)) continue;

                var col = field.Column;
                var dict = model.Data;
                // The template captures the model's dictionary and the column, so it reads the
                // current value each time it renders. Only a string array shows checked items; any
                // other value becomes null through the as-cast. In view mode the group is rendered
                // disabled.
                col.Template = b =>
                {
                    var val = dict?.GetValue(col.Id) as string[];
                    b.OpenComponent<AntCheckboxGroup>(0);
                    b.AddMultipleAttributes(1, new Dictionary<string, object?>
                    {
                        ["Value"] = val,
                        ["Codes"] = col.Codes,
                        ["Id"] = col.Id
                    });
                    if (isView) b.AddAttribute(2, "Disabled", true);
                    b.CloseComponent();
                };
            }
        }
    }

    private Dictionary<string, object> BuildValues()
    {
        var values = new Dictionary<string, object>();
        // Null or blank data, JSON that fails to parse and a JSON null all give an empty
        // dictionary, so a new record starts with no values. Values read this way arrive as
        // JsonElement, which is why checklist entries are normalized afterwards.
        if (!string.IsNullOrWhiteSpace(FormData?.Data))
        {
            try
            {
                values = JsonSerializer.Deserialize<Dictionary<string, object>>(FormData.Data)
                    ?? new Dictionary<string, object>();
            }
            catch
            {
                values = new Dictionary<string, object>();
            }
        }
        return values;
    }

    protected override void BuildRender(RenderTreeBuilder builder)
    {
        // Nothing renders until FormDef is set and init has built the model.
        if (FormDef == null || FormModel == null) return;

        builder.Div("oa-form", () =>
        {
            // 状态标签（有数据时才显示）
            if (FormData != null)
            {
                // The status header only appears when a data record exists; an unknown status
                // shows its raw text with the default color.
                var (text, color) = GetStatusInfo(FormData.Status);
                builder.Tag(text, color);
                if (!string.IsNullOrWhiteSpace(FormData.FormNo))
                    builder.Span($" 编号：{FormData.FormNo}");
                if (!string.IsNullOrWhiteSpace(FormData.ApplyByName))
                    builder.Span($" 申请人：{FormData.ApplyByName}");
                if (FormData.ApplyTime != null)
                    builder.Span($" | {FormData.ApplyTime:yyyy-MM-dd HH:mm}");
            }

            // 表单内容（可滚动）
            builder.Div("kui-form-body-scroll", () =>
            {
                builder.Form(FormModel);
            });

            // 审批流程状态
            if (FlowSteps != null && FlowSteps.Count > 0)
            {
                // The flow panel is shown only when at least one step was loaded.
                builder.Component<FlowProcessPanel>()
                    .Set(c => c.BizId, FormData?.FlowId)
                    .Set(c => c.Steps, FlowSteps)
                    .Build();
            }

            // 操作按钮
            if (Mode == "edit" || Mode == "new")
            {
                builder.FormAction(() =>
                {
                    builder.Button("存草稿", this.Callback<MouseEventArgs>(OnSaveDraftAsync), "default");
                    builder.Button("提交审批", this.Callback<MouseEventArgs>(OnSubmitAsync), "primary");
                });
            }
            else if (Mode == "approve")
            {
                // Each change writes straight into ApproveComment, which the pass and reject
                // handlers read.
                builder.TextArea("审批意见", new InputModel<string>
                {
                    Value = ApproveComment,
                    ValueChanged = EventCallback.Factory.Create<string>(this, v => ApproveComment = v),
                    Rows = 3
                });
                builder.FormAction(() =>
                {
                    builder.Button("审批通过", this.Callback<MouseEventArgs>(OnApprovePassAsync), "primary");
                    builder.Button("退回", this.Callback<MouseEventArgs>(OnApproveRejectAsync), "default");
                });
            }
        });
    }

    private string SerializeFormData()
    {
        var data = FormModel?.Data;
        if (data == null) return "{}";
        // The data is copied into a new dictionary before serializing; a missing model gives "{}".
        return JsonSerializer.Serialize(new Dictionary<string, object>(data));
    }

    /** 保存草稿 */
    private async Task OnSaveDraftAsync(MouseEventArgs args)
    {
        if (FormModel?.Data == null) return;

        FormData.Data = SerializeFormData();
        // Title joins the definition name, applicant and form number, e.g.
        // "Leave-Applicant(F001)"; null parts become empty, giving "Leave-()".
        FormData.Title = $"{FormDef?.Name}-{FormData.ApplyByName}({FormData.FormNo})";
        // Draft save always forces Status to "Draft", whatever the record held before.
        FormData.Status = "Draft";
        var result = await Service.SaveFormDataAsync(FormData);
        if (result.IsValid)
        {
            UI.Success("保存成功");
            // On success the returned record replaces FormData, so later saves and submits send
            // that record. OnActionCompleted is not raised here, unlike submit, pass and reject.
            if (result.Data is SysFormData saved) FormData = saved;
        }
        else
        {
            UI.Error(result.Message);
        }
    }

    /** 提交审批 —— 先本地校验必填字段 */
    private async Task OnSubmitAsync(MouseEventArgs args)
    {
        // 本地校验
        if (Fields?.Count > 0 && FormModel?.Data != null)
        {
            // A missing required field is found in order, its label is shown in a warning, and the
            // service is never called.
            foreach (var field in Fields.Where(f => f.Required))
            {
                // A field counts as missing when its key is absent, its value is null, its text
                // form is blank or it is an empty selection. The first missing field stops the submit.
                if (!FormModel.Data.ContainsKey(field.Id) || FormModel.Data[field.Id] == null ||
                    string.IsNullOrWhiteSpace(FormModel.Data[field.Id]?.ToString()) || FormModel.Data[field.Id] is string[] { Length: 0 })
                {
                    UI.Warning($"请填写字段：{field.Label}");
                    return;
                }
            }
        }

        // Unlike draft save, Status is left unchanged here before the record goes to the service.
        if (FormModel?.Data == null) return;
        FormData.Data = SerializeFormData();
        FormData.Title = $"{FormDef?.Name}-{FormData.ApplyByName}({FormData.FormNo})";
        var result = await Service.SubmitFormDataAsync(FormData);
        if (result.IsValid)
        {
            UI.Success("提交成功");
            await OnActionCompleted.InvokeAsync();
        }
        else
        {
            UI.Error(result.Message);
        }
    }

    /** 审批通过 */
    private async Task OnApprovePassAsync(MouseEventArgs args)
    {
        // Pass needs a TaskId but allows a blank comment. FlowId comes from the parameter, not
        // from FormData.
        if (string.IsNullOrWhiteSpace(TaskId)) return;
        var task = new SysFlowTask { Id = TaskId, FlowId = FlowId, Comment = ApproveComment };
        var result = await Service.ApprovePassAsync(task);
        if (result.IsValid)
        {
            UI.Success("审批通过");
            await OnActionCompleted.InvokeAsync();
        }
        else
        {
            UI.Error(result.Message);
        }
    }

    /** 退回 */
    private async Task OnApproveRejectAsync(MouseEventArgs args)
    {
        if (string.IsNullOrWhiteSpace(TaskId)) return;
        // Reject needs both a TaskId and a comment. The service is only called inside the confirm
        // callback, so cancelling the prompt leaves the task unchanged.
        if (string.IsNullOrWhiteSpace(ApproveComment))
        {
            UI.Warning("请输入退回理由");
            return;
        }
        UI.Confirm("确定退回此申请吗？", async () =>
        {
            var task = new SysFlowTask { Id = TaskId, FlowId = FlowId, Comment = ApproveComment };
            var result = await Service.ApproveRejectAsync(task);
            if (result.IsValid)
            {
                UI.Success("退回成功");
                await OnActionCompleted.InvokeAsync();
            }
            else
            {
                UI.Error(result.Message);
            }
        });
    }

    /// <summary>
    /// Maps status codes to a label and tag color; a null status falls to the default arm and
    /// passes null through as the text.
    /// </summary>
    private static (string Text, string Color) GetStatusInfo(string? status)
    {
        return status switch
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

    /// <summary>
    /// Maps schema type names to form field types; a null or unrecognized name falls back to Text.
    /// </summary>
    private static FieldType GetFieldType(string? type)
    {
        return type switch
        {
            "Text" => FieldType.Text,
            "TextArea" => FieldType.TextArea,
            "Number" => FieldType.Number,
            "Integer" => FieldType.Integer,
            "Date" => FieldType.Date,
            "DateTime" => FieldType.DateTime,
            "Select" => FieldType.Select,
            "RadioList" => FieldType.RadioList,
            "CheckList" => FieldType.CheckList,
            "Switch" => FieldType.Switch,
            "File" => FieldType.File,
            "Password" => FieldType.Password,
            "Hidden" => FieldType.Hidden,
            _ => FieldType.Text
        };
    }
}
