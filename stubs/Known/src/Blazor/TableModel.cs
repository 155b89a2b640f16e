// Stand-in for the Known framework: the table model behind BaseTablePage (columns, query fields,
// toolbar and row actions, paging, form dialogs). Written from the callers in this repository.
using System.Linq.Expressions;
using System.Reflection;

namespace Known.Blazor;

/// <summary>
/// 操作按钮信息。
/// </summary>
public class ActionInfo
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Icon { get; set; }

    private static readonly Dictionary<string, string> Names = new()
    {
        ["New"] = "新增", ["Edit"] = "编辑", ["Delete"] = "删除", ["DeleteM"] = "批量删除", ["View"] = "查看",
        ["Submit"] = "提交", ["Refresh"] = "刷新", ["Import"] = "导入", ["Approve"] = "审核", ["UnApprove"] = "反审核",
        ["Open"] = "启用", ["TransferProfitLoss"] = "结转损益", ["ClosePeriod"] = "期末结账", ["ReopenPeriod"] = "反结账"
    };

    internal static ActionInfo From(MethodInfo method)
    {
        var attr = method.GetCustomAttribute<ActionAttribute>();
        return new ActionInfo { Id = method.Name, Name = attr?.Name ?? Names.GetValueOrDefault(method.Name, method.Name), Icon = attr?.Icon };
    }
}

/// <summary>
/// 工具条配置。
/// </summary>
public class ToolbarModel
{
    public List<ActionInfo> Items { get; } = [];

    /// <summary>
    /// 添加工具条按钮，点击时调用页面同名方法。
    /// </summary>
    public void AddAction(string id, string name, string icon = null)
    {
        if (!Items.Exists(a => a.Id == id))
            Items.Add(new ActionInfo { Id = id, Name = name, Icon = icon });
    }
}

/// <summary>
/// 表格栏位配置构建器。
/// </summary>
public class ColumnBuilder<TItem>(ColumnInfo column)
{
    internal ColumnInfo Column { get; } = column;
    internal Action<RenderTreeBuilder, TItem> CellTemplate { get; set; }

    public ColumnBuilder<TItem> Width(int width) { Column.Width = width; return this; }
    public ColumnBuilder<TItem> Fixed(string type) { Column.Fixed = type; return this; }
    public ColumnBuilder<TItem> Align(string align) { Column.Align = align; return this; }
    public ColumnBuilder<TItem> Name(string name) { Column.Name = name; return this; }
    public ColumnBuilder<TItem> Category(string category, bool isQueryAll = false) { Column.Category = category; Column.IsQueryAll = isQueryAll; return this; }
    public ColumnBuilder<TItem> Visible(bool visible) { Column.IsVisible = visible; return this; }
    public ColumnBuilder<TItem> DefaultAscend() { Column.DefaultSort = "asc"; return this; }
    public ColumnBuilder<TItem> Template(Action<RenderTreeBuilder, TItem> template) { CellTemplate = template; return this; }
    public ColumnBuilder<TItem> Template(Func<TItem, RenderFragment> template) { CellTemplate = (b, r) => b.AddContent(0, template(r)); return this; }
}

/// <summary>
/// 表格栏位模式，Filter 时每个栏位都是查询条件。
/// </summary>
public enum TableColumnMode { Normal, Filter }

/// <summary>
/// 表格配置模型。
/// </summary>
public class TableModel<TItem> where TItem : class, new()
{
    private readonly List<ColumnBuilder<TItem>> columns = [];
    private readonly List<ColumnBuilder<TItem>> autoColumns = [];
    internal Components.KTable<TItem> View { get; set; }

    public TableModel(BaseComponent page, TableColumnMode mode = TableColumnMode.Normal)
    {
        Page = page;
        Mode = mode;
        Name = Utils.GetDisplayName(typeof(TItem));
        foreach (var property in typeof(TItem).GetProperties().Where(p => p.GetCustomAttribute<ColumnAttribute>() != null))
            autoColumns.Add(NewColumn(property, false));
        var methods = page.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                          .Where(m => m.GetCustomAttribute<ActionAttribute>() != null).ToList();
        foreach (var method in methods.Where(m => m.GetParameters().Length == 0))
            Toolbar.Items.Add(ActionInfo.From(method));
        foreach (var method in methods.Where(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(typeof(TItem))))
            Actions.Add(ActionInfo.From(method));
    }

    public BaseComponent Page { get; }
    public TableColumnMode Mode { get; }
    public Action OnResult { get; set; }
    public string Name { get; set; }
    public bool EnableEdit { get; set; } = true;
    public bool ShowPager { get; set; } = true;
    public bool ShowSetting { get; set; } = true;
    public Type FormType { get; set; }
    public FormInfo Form { get; set; }
    public object DefaultQuery { get; set; }
    public ToolbarModel Toolbar { get; } = new();
    public List<ActionInfo> Actions { get; } = [];
    public List<ColumnInfo> QueryColumns { get; } = [];
    public List<TItem> SelectedRows { get; set; } = [];
    public RenderFragment TopTemplate { get; set; }
    public Func<PagingCriteria, Task<PagingResult<TItem>>> OnQuery { get; set; }
    public PagingResult<TItem> Result { get; set; } = new();
    public PagingCriteria Criteria { get; } = new() { PageSize = 20 };

    /// <summary>
    /// 页面配置或添加的栏位按调用顺序在前，实体 [Column] 特性生成而页面未提及的栏位在后。
    /// </summary>
    internal IEnumerable<ColumnBuilder<TItem>> Columns => columns.Concat(autoColumns);
    internal Dictionary<string, string> QueryValues { get; } = [];

    /// <summary>
    /// 取得栏位以便配置：已配置的、实体 [Column] 特性生成的，或新添加一个。
    /// </summary>
    public ColumnBuilder<TItem> Column<TValue>(Expression<Func<TItem, TValue>> selector)
    {
        var property = Utils.GetProperty(selector);
        var builder = columns.FirstOrDefault(c => c.Column.Id == property.Name);
        if (builder != null)
            return builder;
        builder = autoColumns.FirstOrDefault(c => c.Column.Id == property.Name);
        if (builder == null)
            return NewColumn(property, true);
        autoColumns.Remove(builder);
        columns.Add(builder);
        return builder;
    }

    /// <summary>
    /// 添加栏位，isQuery 指定是否加入查询条件；页面再次添加同一属性时另起一个栏位。
    /// </summary>
    public ColumnBuilder<TItem> AddColumn<TValue>(Expression<Func<TItem, TValue>> selector, bool isQuery = false)
    {
        var property = Utils.GetProperty(selector);
        var builder = columns.Any(c => c.Column.Id == property.Name) ? NewColumn(property, true) : Column(selector);
        builder.Column.IsQuery = isQuery || Mode == TableColumnMode.Filter;
        QueryColumns.RemoveAll(c => c.Id == property.Name);
        if (builder.Column.IsQuery)
            QueryColumns.Add(builder.Column);
        return builder;
    }

    private ColumnBuilder<TItem> NewColumn(PropertyInfo property, bool isPage)
    {
        var builder = new ColumnBuilder<TItem>(new ColumnInfo(property));
        if (isPage)
            columns.Add(builder);
        if (builder.Column.IsQuery && QueryColumns.All(c => c.Id != property.Name))
            QueryColumns.Add(builder.Column);
        return builder;
    }

    /// <summary>
    /// 添加查询栏位。
    /// </summary>
    public void AddQueryColumn(ColumnInfo column)
    {
        QueryColumns.RemoveAll(c => c.Id == column.Id);
        QueryColumns.Add(column);
    }

    /// <summary>
    /// 添加行操作按钮，点击时调用页面同名方法并传入行数据。
    /// </summary>
    public void AddAction(string id, string name, string icon = null)
    {
        if (!Actions.Exists(a => a.Id == id))
            Actions.Add(new ActionInfo { Id = id, Name = name, Icon = icon });
    }

    /// <summary>
    /// 重新查询表格数据。
    /// </summary>
    public async Task RefreshAsync()
    {
        if (View != null)
            await View.RefreshAsync();
    }

    public void NewForm(Func<TItem, Task<Result>> onSave, TItem row) => ShowForm("新增", row, false, true, onSave);
    public void NewForm(Func<UploadInfo<TItem>, Task<Result>> onSave, TItem row) => ShowForm("新增", row, false, true, null, onSave);
    public void EditForm(Func<TItem, Task<Result>> onSave, TItem row) => ShowForm("编辑", row, false, false, onSave);
    public void EditForm(Func<UploadInfo<TItem>, Task<Result>> onSave, TItem row) => ShowForm("编辑", row, false, false, null, onSave);
    public void ViewForm(TItem row) => ShowForm("查看", row, true, false);

    /// <summary>
    /// 确认后删除一行数据。
    /// </summary>
    public void Delete(Func<List<TItem>, Task<Result>> action, TItem row) => DeleteRows(action, [row]);

    /// <summary>
    /// 确认后删除一行数据。
    /// </summary>
    public void Delete(Func<TItem, Task<Result>> action, TItem row) => DeleteRows(rows => action(rows[0]), [row]);

    /// <summary>
    /// 确认后删除选中的行数据。
    /// </summary>
    public void DeleteM(Func<List<TItem>, Task<Result>> action)
    {
        if (SelectedRows == null || SelectedRows.Count == 0)
        {
            Page.UI.Warning("请至少选择一条记录进行操作！");
            return;
        }
        DeleteRows(action, SelectedRows.ToList());
    }

    private void DeleteRows(Func<List<TItem>, Task<Result>> action, List<TItem> rows)
    {
        Page.UI.Confirm("确定要删除选中的记录？", async () =>
        {
            var result = await action(rows);
            Page.UI.Result(result, RefreshAsync);
        });
    }

    private void ShowForm(string action, TItem row, bool isView, bool isNew, Func<TItem, Task<Result>> onSave = null, Func<UploadInfo<TItem>, Task<Result>> onSaveFile = null)
    {
        if (FormType == null)
            return;
        var model = new FormModel<TItem>(Page)
        {
            Action = action,
            Title = $"{action}{Name}",
            Data = row,
            IsNew = isNew,
            IsView = isView,
            Info = Form,
            SmallLabel = Form?.SmallLabel == true,
            OnSaved = RefreshAsync
        };
        model.OnSave = onSaveFile == null ? onSave : data => onSaveFile(new UploadInfo<TItem>(data) { Files = model.Files });
        model.Show(FormType);
    }

    internal PagingCriteria BuildCriteria()
    {
        Criteria.Query = QueryValues.Where(q => !string.IsNullOrEmpty(q.Value)).Select(q => new QueryInfo(q.Key, q.Value)).ToList();
        if (!ShowPager)
            Criteria.PageSize = 0;
        var sorts = Columns.Where(c => !string.IsNullOrEmpty(c.Column.DefaultSort)).Select(c => $"{c.Column.Id} {c.Column.DefaultSort}").ToArray();
        Criteria.OrderBys = sorts.Length > 0 ? sorts : null;
        return Criteria;
    }

    internal async Task InvokeAsync(string id, object row)
    {
        var method = Page.GetType().GetMethod(id, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (method == null)
            return;
        var args = method.GetParameters().Length == 0 ? null : new[] { row };
        if (method.Invoke(Page, args) is Task task)
            await task;
    }
}
