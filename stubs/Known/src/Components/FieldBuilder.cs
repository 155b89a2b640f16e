// Stand-in for the Known framework: renders a form's rows and each field's editor by its field
// type, over AntDesign inputs. Written from the callers in this repository.
using AntDesign;
using Known.Blazor;

namespace Known.Components;

static class FieldBuilder
{
    /// <summary>
    /// 生成表单行，字段按行内数量平分宽度。
    /// </summary>
    internal static void BuildRows<TItem>(RenderTreeBuilder builder, FormModel<TItem> model, IEnumerable<FormRow<TItem>> rows) where TItem : class, new()
    {
        builder.OpenComponent<CascadingValue<Action<string, object>>>(0);
        builder.AddAttribute(1, "Name", "KSetField");
        builder.AddAttribute(2, "Value", (Action<string, object>)((id, value) =>
        {
            if (model.Columns.TryGetValue(id, out var column))
                model.ChangeField(column, value);
        }));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
        {
            foreach (var row in rows)
            {
                var fields = row.Fields.Where(f => f.Column.Type != FieldType.Hidden).ToList();
                b.OpenElement(0, "div");
                b.SetKey(string.Join(",", row.Fields.Select(f => f.Column.Id)));
                b.AddAttribute(1, "class", "ant-row kui-form-row");
                foreach (var field in fields)
                {
                    var column = field.Column;
                    b.OpenComponent<DataItem>(2);
                    b.SetKey(column.Id);
                    b.AddAttribute(3, nameof(DataItem.Span), column.Span ?? 24 / Math.Max(1, fields.Count));
                    b.AddAttribute(4, nameof(DataItem.Label), column.Name);
                    b.AddAttribute(5, nameof(DataItem.Required), column.Required && !model.IsView);
                    b.AddAttribute(6, nameof(DataItem.ChildContent), column.Template ?? (b2 => Build(b2, model, column)));
                    b.CloseComponent();
                }
                b.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// 按字段类型生成编辑控件，查看模式或只读字段显示为只读。
    /// </summary>
    internal static void Build<TItem>(RenderTreeBuilder builder, FormModel<TItem> model, ColumnInfo column) where TItem : class, new()
    {
        var value = model.GetValue(column);
        var type = column.Property == null ? null : Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
        var readOnly = model.IsView || column.ReadOnly;
        var receiver = (object)model.View ?? model.Page;
        var codes = column.GetCodes();
        if (type != null && type.IsEnum && codes.Count == 0)
            codes = Enum.GetNames(type).Select(n => new CodeInfo(n, Utils.GetDisplayName(type.GetField(n)))).ToList();

        switch (column.Type)
        {
            case FieldType.Switch:
            case FieldType.CheckBox:
                builder.OpenComponent<Switch>(0);
                builder.AddAttribute(1, "Value", value is true || value?.ToString() == "True");
                builder.AddAttribute(2, "Disabled", readOnly);
                builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<bool>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                break;
            case FieldType.Date:
            case FieldType.DateTime:
                builder.OpenComponent<DatePicker<DateTime?>>(0);
                builder.AddAttribute(1, "Value", Utils.ConvertTo<DateTime?>(value));
                builder.AddAttribute(2, "Disabled", readOnly);
                builder.AddAttribute(3, "ShowTime", (OneOf.OneOf<bool, string>)(column.Type == FieldType.DateTime));
                builder.AddAttribute(4, "Format", column.Type == FieldType.DateTime ? "yyyy-MM-dd HH:mm" : "yyyy-MM-dd");
                builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<DateTime?>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                break;
            case FieldType.Number:
            case FieldType.Integer:
                builder.OpenComponent<InputNumber<decimal?>>(0);
                builder.AddAttribute(1, "Value", Utils.ConvertTo<decimal?>(value));
                builder.AddAttribute(2, "Disabled", readOnly);
                if (column.Type == FieldType.Integer)
                    builder.AddAttribute(3, "Precision", 0);
                builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<decimal?>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                break;
            case FieldType.Select:
            case FieldType.ComboBox:
            case FieldType.Combo:
                builder.OpenComponent<AntSelectCode>(0);
                builder.AddAttribute(1, "DataSource", (IEnumerable<CodeInfo>)codes);
                builder.AddAttribute(2, "Value", value?.ToString());
                builder.AddAttribute(3, "Disabled", readOnly);
                builder.AddAttribute(4, "Placeholder", column.Placeholder ?? "请选择");
                builder.AddAttribute(5, "EnableSearch", column.Type != FieldType.Select);
                builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(receiver, v => model.ChangeField(column, v)));
                if (column.Attributes.TryGetValue("OnSelectedItemChanged", out var onSelected))
                    builder.AddAttribute(7, "OnSelectedItemChanged", onSelected);
                builder.CloseComponent();
                break;
            case FieldType.ComboBoxInput:
                builder.OpenComponent<Input<string>>(0);
                builder.AddAttribute(1, "Value", value?.ToString());
                builder.AddAttribute(2, "ReadOnly", readOnly);
                builder.AddAttribute(3, "Placeholder", column.Placeholder);
                builder.AddAttribute(4, "list", $"list-{column.Id}");
                builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                builder.OpenElement(6, "datalist");
                builder.AddAttribute(7, "id", $"list-{column.Id}");
                foreach (var code in codes)
                {
                    builder.OpenElement(8, "option");
                    builder.AddAttribute(9, "value", code.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
                break;
            case FieldType.RadioList:
                builder.OpenComponent<RadioGroup<string>>(0);
                builder.AddAttribute(1, "Value", value?.ToString());
                builder.AddAttribute(2, "Disabled", readOnly);
                builder.AddAttribute(3, "Options", (OneOf.OneOf<string[], RadioOption<string>[]>)codes.Select(c => new RadioOption<string> { Value = c.Code, Label = c.Name }).ToArray());
                builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                break;
            case FieldType.CheckList:
                builder.OpenComponent<AntCheckboxGroup>(0);
                builder.AddAttribute(1, "Id", column.Id);
                builder.AddAttribute(2, "Value", value as string[] ?? value?.ToString()?.Split(',', StringSplitOptions.RemoveEmptyEntries));
                builder.AddAttribute(3, "Codes", codes);
                builder.AddAttribute(4, "Disabled", readOnly);
                builder.CloseComponent();
                break;
            case FieldType.File:
            case FieldType.Upload:
                builder.OpenComponent<KUpload>(0);
                builder.AddAttribute(1, nameof(KUpload.Value), value?.ToString());
                builder.AddAttribute(2, nameof(KUpload.ReadOnly), readOnly);
                builder.AddAttribute(3, nameof(KUpload.OnFilesChanged), (Func<List<FileDataInfo>, Task>)(files =>
                {
                    model.Files[column.Id] = files;
                    return Task.CompletedTask;
                }));
                builder.CloseComponent();
                break;
            case FieldType.TextArea:
                builder.OpenComponent<TextArea>(0);
                builder.AddAttribute(1, "Value", value?.ToString());
                builder.AddAttribute(2, "ReadOnly", readOnly);
                builder.AddAttribute(3, "Rows", column.Rows > 0 ? column.Rows : 3u);
                builder.AddAttribute(4, "Placeholder", column.Placeholder);
                builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                break;
            default:
                if (type != null && type != typeof(string) && Utils.GetFieldType(type) == FieldType.Number)
                    goto case FieldType.Number;
                builder.OpenComponent<Input<string>>(0);
                builder.AddAttribute(1, "Value", value?.ToString());
                builder.AddAttribute(2, "ReadOnly", readOnly);
                builder.AddAttribute(3, "Type", column.Type == FieldType.Password ? InputType.Password : InputType.Text);
                builder.AddAttribute(4, "Placeholder", column.Placeholder);
                builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                break;
        }
    }
}
