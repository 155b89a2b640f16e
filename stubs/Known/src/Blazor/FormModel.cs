// Stand-in for the Known framework: the form model and form base classes (rows and fields built
// from Model.AddRow().AddColumn(...), saving, the editable item list). Written from the callers here.
using System.Linq.Expressions;
using System.Reflection;
using Known.Components;

namespace Known.Blazor;

/// <summary>
/// 表单字段。
/// </summary>
public class FieldModel<TItem>(ColumnInfo column) where TItem : class, new()
{
    public ColumnInfo Column { get; } = column;
}

/// <summary>
/// 表单行。
/// </summary>
public class FormRow<TItem>(FormModel<TItem> form) where TItem : class, new()
{
    internal FormModel<TItem> Form { get; } = form;
    public List<FieldModel<TItem>> Fields { get; } = [];

    /// <summary>
    /// 在表单中添加下一行。
    /// </summary>
    public FormRow<TItem> AddRow() => form.AddRow();

    /// <summary>
    /// 添加表单字段，action 设置字段的类型、必填、选项等。
    /// </summary>
    public FormRow<TItem> AddColumn<TValue>(Expression<Func<TItem, TValue>> selector, Action<ColumnInfo> action = null) => AddColumn(null, selector, action);

    /// <summary>
    /// 添加指定标签的表单字段。
    /// </summary>
    public FormRow<TItem> AddColumn<TValue>(string label, Expression<Func<TItem, TValue>> selector, Action<ColumnInfo> action = null)
    {
        var column = new ColumnInfo(Utils.GetProperty(selector));
        if (!string.IsNullOrEmpty(label))
            column.Name = label;
        action?.Invoke(column);
        return AddColumn(column);
    }

    /// <summary>
    /// 添加栏位信息定义的字段，字典数据按栏位ID取值。
    /// </summary>
    public FormRow<TItem> AddColumn(params ColumnInfo[] columns)
    {
        foreach (var column in columns)
        {
            Fields.Add(new FieldModel<TItem>(column));
            form.Columns[column.Id ?? Utils.GetNextId()] = column;
        }
        return this;
    }
}

/// <summary>
/// 表单模型。
/// </summary>
public class FormModel<TItem>(BaseComponent page, bool isAuto = true) where TItem : class, new()
{
    public BaseComponent Page { get; } = page;
    public string Action { get; set; }
    public string Title { get; set; }
    public TItem Data { get; set; }
    public Type Type { get; set; }
    private bool? isNew;
    /// <summary>
    /// 是否新增表单，未设置时按操作名称“新增”判断。
    /// </summary>
    public bool IsNew { get => isNew ?? Action == "新增"; set => isNew = value; }
    public bool IsView { get; set; }
    public bool SmallLabel { get; set; }
    public FormInfo Info { get; set; }
    public RenderFragment Footer { get; set; }
    public List<FormRow<TItem>> Rows { get; } = [];
    public Dictionary<string, ColumnInfo> Columns { get; } = [];
    public Dictionary<string, List<FileDataInfo>> Files { get; } = [];
    public Action<string> OnFieldChanged { get; set; }
    public Func<TItem, Task<bool>> OnSaving { get; set; }
    public Func<TItem, Task<Result>> OnSave { get; set; }
    public Func<Task> OnSaved { get; set; }
    public DialogModel Dialog { get; internal set; }
    internal BaseComponent View { get; set; }

    /// <summary>
    /// 添加表单行。
    /// </summary>
    public FormRow<TItem> AddRow(string title = null)
    {
        var row = new FormRow<TItem>(this);
        Rows.Add(row);
        return row;
    }

    /// <summary>
    /// 未添加行时，按实体的 [Form] 特性生成字段。
    /// </summary>
    internal void EnsureRows()
    {
        if (!isAuto || Rows.Count > 0)
            return;
        foreach (var property in typeof(TItem).GetProperties())
        {
            var attr = property.GetCustomAttribute<FormAttribute>();
            if (attr == null)
                continue;
            var column = new ColumnInfo(property);
            if (Enum.TryParse<FieldType>(attr.Type, out var type))
                column.Type = type;
            AddRow().AddColumn(column);
        }
    }

    /// <summary>
    /// 在对话框中显示表单组件，组件显示自己的保存和关闭按钮。
    /// </summary>
    public void Show(Type formType = null)
    {
        Type = formType ?? Type;
        Dialog = new DialogModel
        {
            Title = Title ?? Action,
            Width = Info?.Width,
            Content = b =>
            {
                b.OpenComponent(0, Type);
                b.AddAttribute(1, "Model", this);
                b.AddAttribute(2, "ShowAction", true);
                b.CloseComponent();
            }
        };
        Page.UI.ShowDialog(Dialog);
    }

    /// <summary>
    /// 校验必填字段后保存表单，成功后刷新并在 isClose 时关闭对话框。
    /// </summary>
    public async Task SaveAsync(bool isClose = true)
    {
        foreach (var column in Columns.Values.Where(c => c.Required))
        {
            var value = GetValue(column);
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
        if (isClose)
            await CloseAsync();
        if (OnSaved != null)
            await OnSaved();
    }

    /// <summary>
    /// 关闭表单对话框。
    /// </summary>
    public Task CloseAsync() => Dialog?.CloseAsync() ?? Task.CompletedTask;

    internal object GetValue(ColumnInfo column)
    {
        if (column.Property != null)
            return column.Property.GetValue(Data);
        return Data is IDictionary<string, object> dict && column.Id != null && dict.TryGetValue(column.Id, out var value) ? value : null;
    }

    internal void ChangeField(ColumnInfo column, object value)
    {
        if (column.Property != null)
        {
            var type = column.Property.PropertyType;
            column.Property.SetValue(Data, Utils.ConvertType(type, value) ?? (type.IsValueType ? Activator.CreateInstance(type) : null));
        }
        else if (Data is IDictionary<string, object> dict && column.Id != null)
        {
            dict[column.Id] = value;
        }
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

    /// <summary>
    /// 是否显示表单自己的保存和关闭按钮。
    /// </summary>
    [Parameter] public bool ShowAction { get; set; }

    /// <summary>
    /// 保存成功后是否关闭对话框。
    /// </summary>
    protected bool SaveClose { get; set; } = true;

    protected override async Task OnInitAsync()
    {
        Model ??= new FormModel<TItem>(this) { Data = new TItem(), IsNew = true };
        Model.View = this;
        await OnInitFormAsync();
        Model.EnsureRows();
    }

    /// <summary>
    /// 初始化表单。
    /// </summary>
    protected virtual Task OnInitFormAsync() => Task.CompletedTask;

    protected override void BuildRender(RenderTreeBuilder builder)
    {
        if (IsInitialized)
            BuildForm(builder);
    }

    /// <summary>
    /// 生成表单：字段、页脚或保存/关闭按钮。
    /// </summary>
    protected virtual void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AntForm<TItem>>(0);
        builder.AddAttribute(1, nameof(AntForm<TItem>.Form), Model);
        builder.AddAttribute(2, nameof(AntForm<TItem>.ShowAction), ShowAction && !Model.IsView && Model.Footer == null);
        builder.AddAttribute(3, nameof(AntForm<TItem>.ChildContent), (RenderFragment<TItem>)(data => b => FieldBuilder.BuildRows(b, Model, Model.Rows)));
        builder.AddAttribute(4, nameof(AntForm<TItem>.ListContent), Model.Footer);
        builder.CloseComponent();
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

/// <summary>
/// 输入控件的值和回调。
/// </summary>
public class InputModel<TValue>
{
    public TValue Value { get; set; }
    public EventCallback<TValue> ValueChanged { get; set; }
    public uint Rows { get; set; }
}

/// <summary>
/// 树组件配置，节点为菜单信息。
/// </summary>
public class TreeModel
{
    public bool ExpandRoot { get; set; }
    public List<MenuInfo> Data { get; set; } = [];
    public Func<MenuInfo, Task> OnNodeClick { get; set; }
    public Func<Task<TreeModel>> OnModelChanged { get; set; }
}

/// <summary>
/// 界面配置。
/// </summary>
public static class UIConfig
{
    /// <summary>
    /// 用户表单是否显示页脚。
    /// </summary>
    public static bool UserFormShowFooter { get; set; }
}
