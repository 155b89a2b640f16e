/*
 * Edits a form definition's field layout in memory and writes it back as one serialized schema. On
 * init the page loads the definition named by the route, parses its schema into the Fields list
 * and connects the table straight to that list. Adding, editing, deleting and moving fields change
 * Fields and then renumber Order from list position. Nothing reaches the service until SaveDesign
 * or Preview serializes Fields into FormDef.Schema and calls SaveFormDefAsync. FieldConfigForm is
 * the dialog used to add or edit a single field.
 */
using Known;
using Known.Blazor;
using Known.Entities;
using Known.Extensions;
using RenvaNo.Entities;
using RenvaNo.Services;
using Microsoft.AspNetCore.Components;

namespace RenvaNo.Pages;

/// <summary>
/// 表单设计器 - 表格字段编辑。
/// </summary>
[Route("/approval/formdesign/{FormDefId}")]
[Menu("BDSJ", "表单设计", "branches", 15)]
public class FormDesigner : BaseTablePage<FormFieldSchema>
{
    IApprovalService Service = null!;
    SysFormDef? FormDef;
    /// <summary>
    /// Working copy of the schema. Its list order is the field order, and every change renumbers
    /// Order to match.
    /// </summary>
    List<FormFieldSchema> Fields = [];

    [Parameter] public string FormDefId { get; set; } = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IApprovalService>();
        FormDef = await Service.GetFormDefAsync(FormDefId);
        // When the definition is missing, the method returns before the table is configured, so no
        // toolbar, columns or query callback are set up.
        if (FormDef == null)
        {
            UI.Error("表单定义不存在");
            return;
        }

        Fields = FormFieldSchemaHelper.Parse(FormDef.Schema);
        if (Fields.Count == 0) Fields = [];

        // The query returns the whole list at once, so paging is turned off.
        Table.ShowPager = false;
        Table.Name = "表单设计 - " + FormDef.Name;
        Table.EnableEdit = false;
        Table.FormType = typeof(FieldConfigForm);
        Table.Form = new FormInfo
        {
            Width = 600,
            SmallLabel = true
        };
        Table.OnQuery = OnQueryFieldsAsync;
        Table.Toolbar.AddAction(nameof(AddField), "添加字段");
        Table.Toolbar.AddAction(nameof(SaveDesign), "保存设计");
        Table.Toolbar.AddAction(nameof(Preview), "预览");

        Table.AddColumn(c => c.Type, false).Width(100).Template(r => b =>
        {
            b.Tag(GetFieldTypeName(r.Type!));
        });
        Table.AddColumn(c => c.Required, false).Width(60).Template(r => b =>
        {
            b.Tag(r.Required ? "是" : "否", r.Required ? "red" : null);
        });
        Table.AddColumn(c => c.Span, false).Width(60).Align("center").Name("列宽");

        Table.AddAction(nameof(EditField), "编辑");
        Table.AddAction(nameof(DeleteField), "删除");
        Table.AddAction(nameof(MoveUp), "上移");
        Table.AddAction(nameof(MoveDown), "下移");
    }

    /// <summary>
    /// Ignores the criteria and hands back the in-memory list, so every refresh shows the current
    /// unsaved edits.
    /// </summary>
    private Task<PagingResult<FormFieldSchema>> OnQueryFieldsAsync(PagingCriteria criteria)
    {
        return Task.FromResult(new PagingResult<FormFieldSchema>(Fields));
    }

    /// <summary>
    /// Proposes a position for a new field, assuming two columns per row. It takes the highest row,
    /// finds that row's last column, and wraps to the next row once the next column would pass
    /// column 2. If row 2 already holds column 2, nextCol is 3, so the field goes to row 3, column
    /// 1. If row 2 holds only column 1, the field goes to row 2, column 2. With no fields it starts
    /// at row 1, column 1, order 1.
    /// </summary>
    public void AddField()
    {
        // The Count checks are needed because Max throws on an empty sequence. The Where filter is
        // never empty because maxRow comes from an existing field.
        var maxOrder = Fields.Count > 0 ? Fields.Max(f => f.Order) : 0;
        var maxRow = Fields.Count > 0 ? Fields.Max(f => f.Row) : 1;
        var maxColInRow = Fields.Count > 0
            ? Fields.Where(f => f.Row == maxRow).Max(f => f.Column)
            : 0;
        var nextCol = maxColInRow + 1;
        var nextRow = nextCol > 2 ? maxRow + 1 : maxRow;
        var nextColInNewRow = nextCol > 2 ? 1 : nextCol;
        // Span defaults to 12, half of the 24-unit width that the config form describes.
        var newField = new FormFieldSchema
        {
            Order = maxOrder + 1,
            Row = nextRow,
            Column = nextColInNewRow,
            Span = 12
        };
        Table.NewForm(SaveFieldAsync, newField);
    }

    public void EditField(FormFieldSchema row)
    {
        Table.EditForm(SaveFieldAsync, row);
    }

    /// <summary>
    /// Validates the field, then inserts or replaces it by Id. The duplicate check skips the object
    /// being saved, so editing a field does not clash with its own entry, while a new field that
    /// reuses an existing name is rejected. Replacing by Id works because the name box is read-only
    /// for existing fields.
    /// </summary>
    private async Task<Result> SaveFieldAsync(FormFieldSchema field)
    {
        if (string.IsNullOrWhiteSpace(field.Id))
            return Result.Error("字段名称不能为空");

        if (string.IsNullOrWhiteSpace(field.Label))
            return Result.Error("字段标签不能为空");

        var existing = Fields.FirstOrDefault(f => f.Id == field.Id && !ReferenceEquals(f, field));
        if (existing != null)
            return Result.Error($"字段名称 '{field.Id}' 已存在");

        var index = Fields.FindIndex(f => f.Id == field.Id);
        if (index >= 0)
        {
            Fields[index] = field;
        }
        else
        {
            Fields.Add(field);
        }

        // Order is rebuilt from list position after every save, which overwrites the Order that
        // AddField proposed; a newly added field ends up last.
        for (int i = 0; i < Fields.Count; i++)
        {
            Fields[i].Order = i + 1;
        }

        await Table.RefreshAsync();
        return Result.Success("保存成功");
    }

    public void DeleteField(FormFieldSchema row)
    {
        // Removal is by reference. The remaining fields are renumbered so Order runs 1 to n
        // without gaps.
        Fields.Remove(row);
        for (int i = 0; i < Fields.Count; i++)
        {
            Fields[i].Order = i + 1;
        }
        Table.RefreshAsync();
    }

    public void MoveUp(FormFieldSchema row)
    {
        var index = Fields.IndexOf(row);
        // Index 0 is already first and -1 means the row is not in the list; both leave the list
        // unchanged. A swap changes only list position and Order, while Row and Column keep their
        // values.
        if (index <= 0) return;
        (Fields[index], Fields[index - 1]) = (Fields[index - 1], Fields[index]);
        for (int i = 0; i < Fields.Count; i++)
        {
            Fields[i].Order = i + 1;
        }
        Table.RefreshAsync();
    }

    public void MoveDown(FormFieldSchema row)
    {
        var index = Fields.IndexOf(row);
        // Stops when the row is last or absent.
        if (index < 0 || index >= Fields.Count - 1) return;
        (Fields[index], Fields[index + 1]) = (Fields[index + 1], Fields[index]);
        for (int i = 0; i < Fields.Count; i++)
        {
            Fields[i].Order = i + 1;
        }
        Table.RefreshAsync();
    }

    /// <summary>
    /// Refuses an empty design, then writes the serialized list into the loaded definition and
    /// saves it. On failure the service's message is shown and the in-memory list is kept.
    /// </summary>
    public async Task SaveDesign()
    {
        if (Fields.Count == 0)
        {
            UI.Warning("请至少添加一个字段");
            return;
        }

        FormDef!.Schema = FormFieldSchemaHelper.Serialize(Fields);
        var result = await Service.SaveFormDefAsync(FormDef);
        if (result.IsValid)
        {
            UI.Success("设计保存成功");
            await Table.RefreshAsync();
        }
        else
        {
            UI.Error(result.Message);
        }
    }

    /// <summary>
    /// Saves first so that the entry page reads the current layout. A design with no fields is not
    /// saved, and if the save fails, navigation does not happen.
    /// </summary>
    public async Task Preview()
    {
        if (Fields.Count == 0)
        {
            UI.Warning("请至少添加一个字段");
            return;
        }

        FormDef!.Schema = FormFieldSchemaHelper.Serialize(Fields);
        var result = await Service.SaveFormDefAsync(FormDef);
        if (!result.IsValid)
        {
            UI.Error(result.Message);
            return;
        }

        // The entry page is addressed by the same definition id that this designer was opened
        // with.
        Navigation.NavigateTo($"/approval/formentry/{FormDefId}");
    }

    /// <summary>
    /// Maps stored type codes to display names for the Type column. A code not in the list is shown
    /// as it is.
    /// </summary>
    private static string GetFieldTypeName(string type)
    {
        return type switch
        {
            "Text" => "文本",
            "TextArea" => "多行文本",
            "Number" => "数字",
            "Date" => "日期",
            "DateTime" => "日期时间",
            "Select" => "下拉选择",
            "RadioList" => "单选",
            "CheckList" => "多选",
            "Switch" => "开关",
            "File" => "附件",
            "Integer" => "整数",
            "Password" => "密码",
            "Hidden" => "隐藏",
            _ => type,
        };
    }
}

/// <summary>
/// 字段配置表单。
/// </summary>
internal class FieldConfigForm : BaseForm<FormFieldSchema>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();

        Model.SmallLabel = true;

        Model.AddRow().AddColumn("字段名称", f => f.Id!, c =>
        {
            // The name is editable only on a new field, because SaveFieldAsync finds the entry to
            // replace by this value.
            c.ReadOnly = !Model.IsNew;
            c.Placeholder = "英文字母或数字，如：title";
        });
        Model.AddRow().AddColumn("字段标签", f => f.Label!, c =>
        {
            c.Placeholder = "字段显示名称，如：标题";
        });
        Model.AddRow().AddColumn("字段类型", f => f.Type, c =>
        {
            c.Type = FieldType.Select;
            // Every code here also appears in GetFieldTypeName, so any type chosen here shows a
            // translated name in the table.
            c.Codes =
            [
                new("Text", "文本"),
                new("TextArea", "多行文本"),
                new("Number", "数字"),
                new("Integer", "整数"),
                new("Date", "日期"),
                new("DateTime", "日期时间"),
                new("Select", "下拉选择"),
                new("RadioList", "单选列表"),
                new("CheckList", "多选列表"),
                new("Switch", "开关"),
                new("File", "附件"),
                new("Password", "密码"),
                new("Hidden", "隐藏"),
            ];
        });

        Model.AddRow().AddColumn("必填", f => f.Required, c =>
        {
            c.Type = FieldType.Switch;
        });
        Model.AddRow().AddColumn("占位文本", f => f.Placeholder!);
        Model.AddRow().AddColumn("默认值", f => f.DefaultValue!);

        // Row and Column are entered as plain numbers. They start from the values AddField
        // proposes, and the user may override them.
        Model.AddRow().AddColumn("行号", f => f.Row, c =>
        {
            c.Type = FieldType.Input;
            c.Placeholder = "同行的字段显示在同一行";
        });
        Model.AddRow().AddColumn("列号", f => f.Column, c =>
        {
            c.Type = FieldType.Input;
            c.Placeholder = "字段在行内的排列顺序";
        });
        Model.AddRow().AddColumn("列宽(1-24)", f => f.Span, c =>
        {
            c.Type = FieldType.Input;
            c.Placeholder = "1-24，默认12（半行）";
        });
        Model.AddRow().AddColumn("行数", f => f.Rows, c =>
        {
            c.Type = FieldType.Input;
            c.Placeholder = "多行文本的行数，默认3";
        });
        Model.AddRow().AddColumn("最大长度", f => f.MaxLength, c =>
        {
            c.Type = FieldType.Input;
            c.Placeholder = "最大字符数，0表示不限制";
        });

        Model.AddRow().AddColumn("选项", f => f.Options!, c =>
        {
            c.Type = FieldType.TextArea;
            c.Rows = 4;
            c.Placeholder = "下拉/单选/多选的选项，每行一个，格式：值=标签（如：1=男）";
        });
    }
}
