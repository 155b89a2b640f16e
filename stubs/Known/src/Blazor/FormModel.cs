// Stand-in for the Known framework: the form model and form base classes (rows and fields built
// from Model.AddRow().AddColumn(...), saving, the editable item list). Written from the callers here.
using System.Linq.Expressions;
using System.Reflection;
using Known.Components;

namespace Known.Blazor;

/// <summary>
/// 表单行。
/// </summary>
public class FormRow<TItem>(FormModel<TItem> form) where TItem : class, new()
{
    public List<ColumnInfo> Columns { get; } = [];

    /// <summary>
    /// 添加表单字段，action 设置字段的类型、必填、选项等。
    /// </summary>
    public FormRow<TItem> AddColumn<TValue>(Expression<Func<TItem, TValue>> selector, Action<ColumnInfo> action = null)
    {
        var body = selector.Body is UnaryExpression unary ? unary.Operand : selector.Body;
        var column = new ColumnInfo((PropertyInfo)((MemberExpression)body).Member);
        action?.Invoke(column);
        Columns.Add(column);
        form.Columns.Add(column);
        return this;
    }
}

/// <summary>
/// 表单模型。
/// </summary>
public class FormModel<TItem>(BaseComponent page) where TItem : class, new()
{
    public BaseComponent Page { get; } = page;
    public string Title { get; set; }
    public TItem Data { get; set; }
    public bool IsNew { get; set; }
    public bool IsView { get; set; }
    public bool SmallLabel { get; set; }
    public FormInfo Info { get; set; }
    public RenderFragment Footer { get; set; }
    public List<FormRow<TItem>> Rows { get; } = [];
    public List<ColumnInfo> Columns { get; } = [];
    public Dictionary<string, List<FileDataInfo>> Files { get; } = [];
    public Action<string> OnFieldChanged { get; set; }
    public Func<TItem, Task<bool>> OnSaving { get; set; }
    public Func<TItem, Task<Result>> OnSave { get; set; }
    public Func<Task> OnSaved { get; set; }
    public DialogModel Dialog { get; private set; }
    internal BaseComponent View { get; set; }

    /// <summary>
    /// 添加表单行。
    /// </summary>
    public FormRow<TItem> AddRow()
    {
        var row = new FormRow<TItem>(this);
        Rows.Add(row);
        return row;
    }

    /// <summary>
    /// 在对话框中显示表单组件。
    /// </summary>
    public void Show(Type formType)
    {
        Dialog = new DialogModel
        {
            Title = Title,
            Width = Info?.Width,
            Maximizable = Info?.Maximizable == true,
            Content = b =>
            {
                b.OpenComponent(0, formType);
                b.AddAttribute(1, "Model", this);
                b.CloseComponent();
            }
        };
        Page.UI.ShowDialog(Dialog);
    }

    /// <summary>
    /// 校验必填字段后保存表单，成功后关闭对话框并刷新。
    /// </summary>
    public async Task SaveAsync()
    {
        foreach (var column in Columns.Where(c => c.Required))
        {
            var value = column.Property.GetValue(Data);
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                Page.UI.Error($"{column.Name}不能为空！");
                return;
            }
        }
        if (OnSaving != null && !await OnSaving(Data))
            return;
        if (OnSave == null)
        {
            await CloseAsync();
            return;
        }
        var result = await OnSave(Data);
        if (!result.IsValid)
        {
            Page.UI.Error(result.Message);
            return;
        }
        Page.UI.Success(result.Message);
        await CloseAsync();
        if (OnSaved != null)
            await OnSaved();
    }

    /// <summary>
    /// 关闭表单对话框。
    /// </summary>
    public Task CloseAsync() => Dialog?.CloseAsync() ?? Task.CompletedTask;

    internal void ChangeField(ColumnInfo column, object value)
    {
        column.Property.SetValue(Data, Utils.ConvertType(column.Property.PropertyType, value) ?? (column.Property.PropertyType.IsValueType ? Activator.CreateInstance(column.Property.PropertyType) : null));
        OnFieldChanged?.Invoke(column.Id);
        View?.StateChanged();
    }
}

/// <summary>
/// 表单基类，按 Model 的行和字段生成表单。
/// </summary>
public class BaseForm<TItem> : BaseComponent where TItem : class, new()
{
    [Parameter] public FormModel<TItem> Model { get; set; }

    protected override async Task OnInitAsync()
    {
        Model ??= new FormModel<TItem>(this) { Data = new TItem(), IsNew = true };
        Model.View = this;
        await OnInitFormAsync();
    }

    /// <summary>
    /// 初始化表单。
    /// </summary>
    protected virtual Task OnInitFormAsync() => Task.CompletedTask;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsInitialized)
            return;
        builder.OpenComponent<AntForm<TItem>>(0);
        builder.AddAttribute(1, nameof(AntForm<TItem>.Form), Model);
        builder.AddAttribute(2, nameof(AntForm<TItem>.ShowAction), !Model.IsView);
        builder.AddAttribute(3, nameof(AntForm<TItem>.ChildContent), (RenderFragment<TItem>)(data => BuildFields));
        builder.CloseComponent();
    }

    /// <summary>
    /// 生成表单的行和字段。
    /// </summary>
    protected void BuildFields(RenderTreeBuilder builder)
    {
        foreach (var row in Model.Rows)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ant-row kui-form-row");
            foreach (var column in row.Columns)
            {
                builder.OpenComponent<DataItem>(2);
                builder.SetKey(column);
                builder.AddAttribute(3, nameof(DataItem.Span), column.Span > 0 ? column.Span : 24 / Math.Max(1, row.Columns.Count));
                builder.AddAttribute(4, nameof(DataItem.Label), column.Name);
                builder.AddAttribute(5, nameof(DataItem.Required), column.Required && !Model.IsView);
                builder.AddAttribute(6, nameof(DataItem.ChildContent), (RenderFragment)(b => FieldBuilder.Build(b, Model, column)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }
}

/// <summary>
/// 带明细列表的表单基类。
/// </summary>
public class BaseForm<TItem, TListItem> : BaseForm<TItem> where TItem : class, new() where TListItem : class, new()
{
    /// <summary>
    /// 明细列表。
    /// </summary>
    public List<TListItem> ListItems { get; } = [];

    /// <summary>
    /// 明细行增删后调用。
    /// </summary>
    protected virtual void OnRowChanged() => StateChanged();

    /// <summary>
    /// 添加明细行。
    /// </summary>
    protected virtual void OnAdd()
    {
        ListItems.Add(new TListItem());
        OnRowChanged();
    }

    /// <summary>
    /// 删除明细行。
    /// </summary>
    protected virtual void OnDelete(TListItem item)
    {
        ListItems.Remove(item);
        OnRowChanged();
    }
}
