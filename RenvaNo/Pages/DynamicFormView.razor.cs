/*
 * Shows a form whose fields come from a stored schema and lets the user fill it, save a draft,
 * submit it, or approve or reject it as a flow task. OnInitAsync loads the definition and any
 * existing data, sets Mode from the route parameters and the data's status, builds the form model
 * from the deserialized values and fetches the flow steps. The render methods and action buttons
 * all branch on the shared Mode string: "new" and "edit" allow saving and submitting, "approve"
 * shows the comment box and decision buttons, and "view" is read-only. Save, submit and approve
 * each send FormData or CurrentTask to the approval service and report its result.
 */
using RenvaNo.Entities;
using RenvaNo.Models;
using RenvaNo.Services;
using Known;
using Known.Blazor;
using Known.Components;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace RenvaNo.Pages;

[Anonymous]
[Route("/approval/formentry/{FormDefId}")]
[Route("/approval/formentry/{FormDefId}/{FormDataId}")]
[Route("/approval/formentry/{FormDefId}/{FormDataId}/{TaskId}")]
public class DynamicFormView : BaseComponent, IAuthComponent
{
    /// <summary>
    /// Assigned at the start of OnInitAsync; every handler and later load step relies on it.
    /// </summary>
    private IApprovalService Service = null!;
    private SysFormDef? FormDef;
    private SysFormData? FormData;
    private List<FormFieldSchema> Fields = [];
    private FormModel<Dictionary<string, object?>>? FormModel;
    private SysFlowTask? CurrentTask;
    private string? ReturnUrl;
    /// <summary>
    /// One of "new", "edit", "view" or "approve". It drives read-only state, the info box, the
    /// buttons and the back target.
    /// </summary>
    private string Mode = "new";
    private List<FlowProcessStep>? FlowSteps;
    private string? ApproveComment;

    /// <summary>
    /// Always reports valid. Together with the Anonymous attribute, the page opens without any
    /// permission check.
    /// </summary>
    ActiveInfo IAuthComponent.ValidateAuth() => new() { IsValid = true };

    [Parameter] public string? FormDefId { get; set; }
    [Parameter] public string? FormDataId { get; set; }
    [Parameter] public string? TaskId { get; set; }

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();
        Service = await CreateServiceAsync<IApprovalService>();

        var uri = Navigation.Uri;
        // The offset 11 is the length of "?returnUrl=". Everything after that marker, including
        // any later query text, is unescaped and taken as the return address.
        var returnUrlIdx = uri.IndexOf("?returnUrl=", StringComparison.OrdinalIgnoreCase);
        if (returnUrlIdx >= 0)
            ReturnUrl = Uri.UnescapeDataString(uri[(returnUrlIdx + 11)..]);
        // Only a local path is taken as the return address.
        if (ReturnUrl?.StartsWith('/') != true || ReturnUrl.StartsWith("//") || ReturnUrl.StartsWith("/\\"))
            ReturnUrl = null;

        // If the definition is missing, the method stops early and FormModel stays null.
        // BuildRender then draws nothing.
        FormDef = await Service.GetFormDefAsync(FormDefId);
        if (FormDef is null)
        {
            UI.Error("表单定义不存在");
            return;
        }

        Fields = FormFieldSchemaHelper.Parse(FormDef.Schema);

        if (!string.IsNullOrWhiteSpace(FormDataId))
        {
            FormData = await Service.GetFormDataAsync(FormDataId);
            if (FormData is null)
            {
                UI.Error("表单数据不存在");
                return;
            }

            if (!string.IsNullOrWhiteSpace(TaskId))
            {
                // A task id always selects approve mode, whatever the data's status. If no task
                // info is found, CurrentTask stays null and the approve buttons do nothing.
                Mode = "approve";
                var taskInfo = await Service.GetFormTaskInfoAsync(TaskId);
                if (taskInfo is not null)
                {
                    CurrentTask = new SysFlowTask
                    {
                        Id = taskInfo.TaskId,
                        FlowId = taskInfo.FlowId
                    };
                }
            }
            else if (FormData.Status == "Draft" || FormData.Status == "Rejected")
            {
                Mode = "edit";
            }
            else
            {
                Mode = "view";
            }
        }
        else
        {
            var userName = Context.CurrentUser?.Name;
            // Gives "FM", a 14-digit local timestamp, and a number from 100 to 998, because the
            // upper bound of Next is exclusive.
            var formNo = $"FM{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            FormData = new SysFormData
            {
                FormDefId = FormDefId,
                FormNo = formNo,
                Status = "Draft",
                Title = $"{FormDef.Name}-{userName}({formNo})",
                ApplyById = Context.CurrentUser?.UserName,
                ApplyByName = userName,
                ApplyTime = DateTime.Now
            };
            Mode = "new";
        }

        var values = BuildValues();
        FormModel = BuildFormModel(values);

        // Data that already has a flow shows that flow's actual process. Otherwise the steps are
        // previewed from the form definition.
        if (!string.IsNullOrWhiteSpace(FormData?.FlowId))
        {
            FlowSteps = await Service.GetFlowProcessAsync(FormData.FlowId);
        }
        else
        {
            FlowSteps = await Service.GetFlowDefStepsAsync(FormDefId);
        }
    }

    private Dictionary<string, object?> BuildValues()
    {
        // Missing, blank or unparsable JSON all give an empty dictionary, so the form opens with
        // no values instead of failing.
        if (string.IsNullOrWhiteSpace(FormData?.Data))
            return [];

        try
        {
            var dict = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object?>>(FormData.Data);
            return dict ?? [];
        }
        catch
        {
            return [];
        }
    }

    private FormModel<Dictionary<string, object?>> BuildFormModel(Dictionary<string, object?> values)
    {
        // View and approve modes both render the fields read-only. Only new and edit allow input.
        var isView = Mode == "view" || Mode == "approve";
        // The inner check does not depend on f. With two or more distinct Row values every field
        // matches, so layout mode turns on. Example: fields with rows 1, 1 and 2 use layout even
        // though every Column is 1.
        var hasLayout = Fields.Any(f => f.Column > 1 || f.Row > 1 || Fields.Select(x => x.Row).Distinct().Count() > 1);

        // Must run before the model and the templates use the values. The check list template
        // reads each value as a string array, so an unconverted value would render as unchecked.
        NormalizeCheckListValues(values);

        var model = new FormModel<Dictionary<string, object?>>(this, false)
        {
            Data = values,
            IsView = isView,
            Info = new FormInfo
            {
                SmallLabel = true
            }
        };
        // Re-renders on every field change so the UI reflects edits at once.
        model.OnFieldChanged += _ => StateHasChanged();

        if (hasLayout)
        {
            // Rows are placed in ascending Row order. Within a row, fields go by Column, then
            // Order.
            var rows = Fields.Select(f => f.Row).Distinct().OrderBy(r => r);
            foreach (var rowNo in rows)
            {
                var rowFields = Fields.Where(f => f.Row == rowNo)
                    .OrderBy(f => f.Column)
                    .ThenBy(f => f.Order)
                    .ToList();

                var columns = rowFields.Select(f => new ColumnInfo
                {
                    Id = f.Id,
                    Name = f.Label,
                    Type = GetFieldType(f.Type),
                    Required = f.Required,
                    Placeholder = f.Placeholder,
                    Span = f.Span > 0 ? f.Span : 12,
                    Rows = (uint)Math.Max(1, f.Rows),
                    Codes = f.GetOptionCodes()
                }).ToArray();

                model.AddRow().AddColumn(columns);
            }
        }
        else
        {
            var rowColumns = new List<ColumnInfo>();
            var currentSpan = 0;
            foreach (var field in Fields.OrderBy(f => f.Order))
            {
                var span = field.Span > 0 ? field.Span : 12;
                // Flows fields into rows of at most 24 span units. Example: spans 12, 12 and 8
                // make one row of 12+12=24, then 8 starts a new row. A field wider than 24 still
                // goes into an empty row by itself.
                if (currentSpan + span > 24 && rowColumns.Count > 0)
                {
                    model.AddRow().AddColumn(rowColumns.ToArray());
                    rowColumns.Clear();
                    currentSpan = 0;
                }
                rowColumns.Add(new ColumnInfo
                {
                    Id = field.Id,
                    Name = field.Label,
                    Type = GetFieldType(field.Type),
                    Required = field.Required,
                    Placeholder = field.Placeholder,
                    Span = span,
                    Rows = (uint)Math.Max(1, field.Rows),
                    Codes = field.GetOptionCodes()
                });
                currentSpan += span;
            }
            // Flushes the last partly filled row, which the loop never emits.
            if (rowColumns.Count > 0)
            {
                model.AddRow().AddColumn(rowColumns.ToArray());
            }
        }

        SetCheckListTemplates(model, isView);

        return model;
    }

    private void NormalizeCheckListValues(Dictionary<string, object?> values)
    {
        if (Fields == null || values == null) return;

        foreach (var field in Fields.Where(f => f.Type == "CheckList"))
        {
            // Deserialized values arrive as JsonElement. Arrays become string arrays, and each
            // element must be a JSON string or null because GetString throws otherwise. A plain
            // string becomes a one-item array. Other kinds are left unchanged.
            if (values.TryGetValue(field.Id, out var val) && val != null)
            {
                if (val is System.Text.Json.JsonElement je)
                {
                    if (je.ValueKind == System.Text.Json.JsonValueKind.Array)
                    {
                        values[field.Id] = je.EnumerateArray().Select(e => e.GetString()).ToArray();
                    }
                }
                else if (val is string s)
                {
                    values[field.Id] = new[] { s };
                }
            }
        }
    }

    private void SetCheckListTemplates(FormModel<Dictionary<string, object?>> model, bool isView)
    {
        if (Fields == null) return;

        // Collects the ids of fields whose schema type is CheckList. Only those columns get the
        // custom template.
        var checkListIds = Fields.Where(f => f.Type == "CheckList").Select(f => f.Id).ToHashSet();
        if (checkListIds.Count == 0) return;

        foreach (var row in model.Rows)
        {
            foreach (var fm in row.Fields)
            {
                if (checkListIds.Contains(fm.Column.Id))
                {
                    var col = fm.Column;
                    var dict = model.Data;
                    // The template reads the value from the model's data at render time, so it
                    // shows the current selection, not a snapshot.
                    col.Template = (RenderTreeBuilder builder) =>
                    {
                        var value = dict?.GetValue(col.Id) as string[];
                        builder.OpenComponent<AntCheckboxGroup>(0);
                        builder.AddMultipleAttributes(1, new Dictionary<string, object?>
                        {
                            ["Value"] = value,
                            ["Codes"] = col.Codes,
                            ["Id"] = col.Id
                        });
                        // In view and approve modes the group is disabled, matching the read-only
                        // form.
                        if (isView) builder.AddAttribute(2, "Disabled", true);
                        builder.CloseComponent();
                    };
                }
            }
        }
    }

    protected override void BuildRender(RenderTreeBuilder builder)
    {
        // Draws nothing when initialization stopped early.
        if (FormDef is null || FormModel is null) return;

        builder.Div("oa-form", () =>
        {
            // More than five fields switch to the split layout, with info and actions on the left
            // and the scrolling form and flow on the right.
            if (Fields.Count > 5)
                BuildScrollableRender(builder);
            else
                BuildNormalRender(builder);
        });
    }

    private void BuildNormalRender(RenderTreeBuilder builder)
    {
        builder.FormPage(() =>
        {
            BuildFormInfo(builder);
            builder.Div("kui-form-body-scroll", () =>
            {
                builder.Form(FormModel!);
            });
            BuildFlowProcess(builder);
            BuildFormActions(builder);
        });
    }

    private void BuildScrollableRender(RenderTreeBuilder builder)
    {
        builder.Div("kui-form-page", () =>
        {
            builder.Div("kui-form-right-scroll", () =>
            {
                builder.Div("left", () =>
                {
                    BuildFormInfo(builder);
                    BuildFormActions(builder);
                });
                builder.Div("right", () =>
                {
                    builder.Div("form-scroll", () =>
                    {
                        builder.Div("kui-form-body-scroll", () =>
                        {
                            builder.Form(FormModel!);
                        });
                    });
                    if (FlowSteps != null && FlowSteps.Count > 0)
                    {
                        builder.Div("flow-scroll", () =>
                        {
                            builder
                                .Component<WorkFlows.FlowProcessPanel>()
                                .Set(c => c.BizId, FormData?.FlowId)
                                .Set(c => c.Steps, FlowSteps)
                                .Build();
                        });
                    }
                });
            });
        });
    }

    private void BuildFormInfo(RenderTreeBuilder builder)
    {
        // New forms have no number or status worth showing yet, so the info box is skipped.
        if (Mode == "new" || FormData is null) return;

        var (statusText, statusColor) = GetStatusInfo(FormData.Status);
        builder.GroupBox("表单信息", () =>
        {
            builder.Tag(statusText, statusColor);
            if (!string.IsNullOrWhiteSpace(FormData.FormNo))
                builder.Text(" 编号：" + FormData.FormNo);
            // Falls back to the applicant's account id when no display name was recorded.
            builder.Text(" 申请人：" + (FormData.ApplyByName ?? FormData.ApplyById));
            if (FormData.ApplyTime.HasValue)
                builder.Text($" | {FormData.ApplyTime:yyyy-MM-dd HH:mm}");
        });
    }

    private void BuildFlowProcess(RenderTreeBuilder builder)
    {
        if (FlowSteps == null || FlowSteps.Count == 0) return;

        builder
            .Component<WorkFlows.FlowProcessPanel>()
            .Set(c => c.BizId, FormData?.FlowId)
            .Set(c => c.Steps, FlowSteps)
            .Build();
    }

    private void BuildFormActions(RenderTreeBuilder builder)
    {
        builder.FormAction(() =>
        {
            if (Mode == "new" || Mode == "edit")
            {
                builder.Button("保存草稿", this.Callback<MouseEventArgs>(OnSaveDraftAsync), "primary");
                builder.Button("提交审批", this.Callback<MouseEventArgs>(OnSubmitAsync), "primary");
            }
            else if (Mode == "approve")
            {
                // Binds the text area two-way to ApproveComment, which both decision handlers send
                // as the task comment.
                builder.TextArea("审批意见", new InputModel<string> { Value = ApproveComment, ValueChanged = EventCallback.Factory.Create<string>(this, v => ApproveComment = v), Rows = 3 });
                builder.Button("审批通过", this.Callback<MouseEventArgs>(OnApprovePassAsync), "primary");
                builder.Button("退回", this.Callback<MouseEventArgs>(OnApproveRejectAsync), "primary");
            }
            builder.Button("返回", this.Callback<MouseEventArgs>(e =>
            {
                // Approve mode always returns to the task list and ignores ReturnUrl. Other modes
                // use the checked ReturnUrl or the form definition list.
                var returnTo = Mode == "approve" ? "/approval/task" : (ReturnUrl ?? "/approval/formdef");
                Navigation.NavigateTo(returnTo);
                return Task.CompletedTask;
            }), "primary");
        });
    }

    private async Task OnSaveDraftAsync(MouseEventArgs args)
    {
        await SaveFormDataAsync("Draft");
    }

    private async Task OnSubmitAsync(MouseEventArgs args)
    {
        if (Fields.Count > 0 && FormModel!.Data != null)
        {
            foreach (var field in Fields.Where(f => f.Required))
            {
                // A required field fails if it is absent, null, blank as text, or an empty string
                // array such as an unticked check list. Values like 0 or false pass, because their
                // text is not blank.
                if (!FormModel.Data.ContainsKey(field.Id) || FormModel.Data[field.Id] == null || string.IsNullOrWhiteSpace(FormModel.Data[field.Id]?.ToString()) || FormModel.Data[field.Id] is string[] { Length: 0 })
                {
                    UI.Warning("请填写字段：" + field.Label);
                    return;
                }
            }
        }

        // Serializes the current values and rebuilds the title before submitting. Status is not
        // set here, unlike SaveFormDataAsync.
        FormData!.Data = SerializeValues();
        FormData.Title = $"{FormDef!.Name}-{FormData.ApplyByName}({FormData.FormNo})";

        var result = await Service.SubmitFormDataAsync(FormData);
        if (result.IsValid)
        {
            UI.Success("提交成功");
            Navigation.NavigateTo(ReturnUrl ?? "/approval/formdef");
        }
        else
        {
            UI.Error(result.Message!);
        }
    }

    private async Task OnApprovePassAsync(MouseEventArgs args)
    {
        if (CurrentTask is null) return;
        // A pass needs no comment. The comment is sent even if it is empty.
        CurrentTask.Comment = ApproveComment;
        var result = await Service.ApprovePassAsync(CurrentTask);
        if (result.IsValid)
        {
            UI.Success("审批通过");
            Navigation.NavigateTo("/approval/task");
        }
        else
        {
            UI.Error(result.Message!);
        }
    }

    private async Task OnApproveRejectAsync(MouseEventArgs args)
    {
        if (CurrentTask is null) return;
        // A rejection needs a reason, checked before the confirm dialog is shown.
        if (string.IsNullOrWhiteSpace(ApproveComment))
        {
            UI.Warning("请输入退回理由");
            return;
        }
        // The service call runs only if the user confirms in the dialog.
        UI.Confirm("确定退回此申请吗？", async () =>
        {
            CurrentTask.Comment = ApproveComment;
            var result = await Service.ApproveRejectAsync(CurrentTask);
            if (result.IsValid)
            {
                UI.Success("退回成功");
                Navigation.NavigateTo("/approval/task");
            }
            else
            {
                UI.Error(result.Message!);
            }
        });
    }

    private async Task SaveFormDataAsync(string status)
    {
        // Returns without saving or any message when the model holds no data.
        if (FormModel!.Data is null) return;

        FormData!.Data = SerializeValues();
        FormData.Title = $"{FormDef!.Name}-{FormData.ApplyByName}({FormData.FormNo})";
        FormData.Status = status;

        var result = await Service.SaveFormDataAsync(FormData);
        if (result.IsValid)
        {
            UI.Success("保存成功");
            // Adopts the saved record returned by the service, along with its id. Later saves then
            // work on that record, not a fresh one.
            if (result.Data is SysFormData savedFormData)
            {
                FormData = savedFormData;
                FormDataId = savedFormData.Id;
            }
            // After a first save, a new form behaves as an edit. The form model is not rebuilt, so
            // the entered values stay on screen.
            Mode = "edit";
        }
        else
        {
            UI.Error(result.Message!);
        }
    }

    private string SerializeValues()
    {
        if (FormModel!.Data is null) return "{}";
        // Serializes a copy of the model's dictionary into the JSON stored in FormData.Data.
        // BuildValues reads that JSON back on the next load.
        return System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, object?>(FormModel.Data));
    }

    /// <summary>
    /// Any unknown schema type renders as a plain text input.
    /// </summary>
    private static FieldType GetFieldType(string type) => type switch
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

    /// <summary>
    /// An unknown status is shown as its raw text with the default color.
    /// </summary>
    private static (string? text, string color) GetStatusInfo(string? status) => status switch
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
