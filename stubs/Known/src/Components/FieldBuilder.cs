// Stand-in for the Known framework: renders a form field's editor by its field type, over
// AntDesign inputs. Written from the callers in this repository.
using AntDesign;
using Known.Blazor;

namespace Known.Components;

static class FieldBuilder
{
    /// <summary>
    /// 按字段类型生成编辑控件，查看模式或只读字段显示为只读。
    /// </summary>
    internal static void Build<TItem>(RenderTreeBuilder builder, FormModel<TItem> model, ColumnInfo column) where TItem : class, new()
    {
        var property = column.Property;
        var value = property.GetValue(model.Data);
        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        var readOnly = model.IsView || column.ReadOnly;
        var receiver = model.View ?? model.Page;
        var codes = column.GetCodes();
        if (type.IsEnum && codes.Count == 0)
            codes = Enum.GetNames(type).Select(n => new CodeInfo(n, Utils.GetDisplayName(type.GetField(n)))).ToList();

        switch (column.Type)
        {
            case FieldType.Switch:
            case FieldType.CheckBox:
                builder.OpenComponent<Switch>(0);
                builder.AddAttribute(1, "Value", value is true);
                builder.AddAttribute(2, "Disabled", readOnly);
                builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<bool>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                break;
            case FieldType.Date:
            case FieldType.DateTime:
                builder.OpenComponent<DatePicker<DateTime?>>(0);
                builder.AddAttribute(1, "Value", value as DateTime?);
                builder.AddAttribute(2, "Disabled", readOnly);
                builder.AddAttribute(3, "ShowTime", column.Type == FieldType.DateTime);
                builder.AddAttribute(4, "Format", column.Type == FieldType.DateTime ? "yyyy-MM-dd HH:mm" : "yyyy-MM-dd");
                builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<DateTime?>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                break;
            case FieldType.Number:
                builder.OpenComponent<InputNumber<decimal?>>(0);
                builder.AddAttribute(1, "Value", Utils.ConvertTo<decimal?>(value));
                builder.AddAttribute(2, "Disabled", readOnly);
                builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<decimal?>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                break;
            case FieldType.Select:
                builder.OpenComponent<AntSelectCode>(0);
                builder.AddAttribute(1, "DataSource", (IEnumerable<CodeInfo>)codes);
                builder.AddAttribute(2, "Value", value?.ToString());
                builder.AddAttribute(3, "Disabled", readOnly);
                builder.AddAttribute(4, "Placeholder", column.Placeholder ?? "请选择");
                builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                break;
            case FieldType.RadioList:
                builder.OpenComponent<RadioGroup<string>>(0);
                builder.AddAttribute(1, "Value", value?.ToString());
                builder.AddAttribute(2, "Disabled", readOnly);
                builder.AddAttribute(3, "Options", (OneOf.OneOf<string[], RadioOption<string>[]>)codes.Select(c => new RadioOption<string> { Value = c.Code, Label = c.Name }).ToArray());
                builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(receiver, v => model.ChangeField(column, v)));
                builder.CloseComponent();
                break;
            case FieldType.File:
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
