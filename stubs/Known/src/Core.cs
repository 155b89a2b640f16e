// Stand-in for the Known framework: the core model types (results, paging, codes, attributes)
// that the modules call. Written from the callers in this repository.
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Known;

/// <summary>
/// 操作结果。
/// </summary>
public class Result
{
    public bool IsValid { get; set; }
    public string Message { get; set; }
    public object Data { get; set; }

    public static Result Success(string message = null, object data = null) => new() { IsValid = true, Message = message, Data = data };
    public static Result Error(string message, object data = null) => new() { IsValid = false, Message = message, Data = data };

    /// <summary>
    /// 取得结果数据。
    /// </summary>
    public T DataAs<T>() => Data is T t ? t : Data is JsonElement e ? e.Deserialize<T>(Json.Options) : default;
}

/// <summary>
/// 查询条件信息。
/// </summary>
public class QueryInfo
{
    public QueryInfo() { }
    public QueryInfo(string id, string value) { Id = id; Value = value; }

    public string Id { get; set; }
    public string Type { get; set; }
    public string Value { get; set; }
}

/// <summary>
/// 查询类型。
/// </summary>
public enum QueryType { Contain, Equal }

/// <summary>
/// 分页查询条件。
/// </summary>
public class PagingCriteria
{
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 10;
    public string[] OrderBys { get; set; }
    public List<QueryInfo> Query { get; set; } = [];

    /// <summary>
    /// 取得查询参数值，不存在或无法转换时返回默认值。
    /// </summary>
    public T GetParameter<T>(string id)
    {
        var value = Query?.FirstOrDefault(q => q.Id == id)?.Value;
        return Utils.ConvertTo<T>(value);
    }

    /// <summary>
    /// 设置查询条件值和查询类型，已存在则覆盖。
    /// </summary>
    public void SetQuery(string id, QueryType type, string value)
    {
        SetQuery(id, value);
        Query.First(q => q.Id == id).Type = type.ToString();
    }

    /// <summary>
    /// 设置查询条件值，已存在则覆盖。
    /// </summary>
    public void SetQuery(string id, object value)
    {
        Query ??= [];
        var text = value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : value?.ToString();
        var query = Query.FirstOrDefault(q => q.Id == id);
        if (query == null)
            Query.Add(new QueryInfo(id, text));
        else
            query.Value = text;
    }

    /// <summary>
    /// 移除查询条件。
    /// </summary>
    public void RemoveQuery(string id) => Query?.RemoveAll(q => q.Id == id);
}

/// <summary>
/// 分页查询结果。
/// </summary>
public class PagingResult<T>
{
    public PagingResult() { }
    public PagingResult(List<T> pageData) : this(pageData?.Count ?? 0, pageData) { }
    public PagingResult(int totalCount, List<T> pageData, Dictionary<string, object> sums = null)
    {
        Sums = sums;
        TotalCount = totalCount;
        PageData = pageData ?? [];
    }

    public int TotalCount { get; set; }
    public List<T> PageData { get; set; } = [];
    public Dictionary<string, object> Sums { get; set; }
}

/// <summary>
/// 代码表信息。
/// </summary>
public class CodeInfo
{
    public CodeInfo() { }
    public CodeInfo(string code, string name) { Code = code; Name = name; }
    public CodeInfo(string category, string code, string name) { Category = category; Code = code; Name = name; }

    public string Category { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// 解析"代码:名称"或"代码"以逗号分隔的字符串。
    /// </summary>
    public static List<CodeInfo> Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return [];
        return text.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s =>
        {
            var parts = s.Split(':');
            return parts.Length > 1 ? new CodeInfo(parts[0].Trim(), parts[1].Trim()) : new CodeInfo(s.Trim(), s.Trim());
        }).ToList();
    }
}

/// <summary>
/// 字段类型。
/// </summary>
public enum FieldType
{
    Text, TextArea, Date, DateTime, Number, Integer, Switch, CheckBox, CheckList, RadioList, Select, Password, File, Upload,
    Hidden, ComboBox, ComboBoxInput, Combo, Input, Custom
}

/// <summary>
/// 栏位信息，用于表格列、查询和表单字段。
/// </summary>
public class ColumnInfo
{
    public ColumnInfo() { }
    internal ColumnInfo(System.Reflection.PropertyInfo property)
    {
        Property = property;
        Id = property.Name;
        Name = Utils.GetDisplayName(property);
        var attr = property.GetCustomAttributes(typeof(ColumnAttribute), true).FirstOrDefault() as ColumnAttribute;
        if (attr != null)
        {
            Width = attr.Width;
            IsQuery = attr.IsQuery;
            IsViewLink = attr.IsViewLink;
        }
        Required = property.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.RequiredAttribute), true).Length > 0;
        Type = Utils.GetFieldType(property.PropertyType);
        if (property.GetCustomAttributes(typeof(FormAttribute), true).FirstOrDefault() is FormAttribute form && Enum.TryParse<FieldType>(form.Type, out var type))
            Type = type;
    }

    internal System.Reflection.PropertyInfo Property { get; set; }
    public string Id { get; set; }
    public string Name { get; set; }
    public FieldType Type { get; set; }
    public string Category { get; set; }
    public List<CodeInfo> Codes { get; set; }
    public bool IsQuery { get; set; }
    public bool IsViewLink { get; set; }
    public bool IsQueryAll { get; set; }
    public bool Required { get; set; }
    public bool ReadOnly { get; set; }
    public string Placeholder { get; set; }
    public uint Rows { get; set; }
    public int Width { get; set; }
    public int? Span { get; set; }
    public string CustomField { get; set; }
    public Dictionary<string, object> Attributes { get; set; } = [];
    public RenderFragment Template { get; set; }
    public string Fixed { get; set; }
    public string Align { get; set; }
    public string DefaultSort { get; set; }
    public bool IsVisible { get; set; } = true;

    /// <summary>
    /// 取得下拉选项，优先使用 Codes，其次解析 Category。
    /// </summary>
    public List<CodeInfo> GetCodes() => Codes ?? Cache.GetCodes(Category) ?? CodeInfo.Parse(Category);
}

/// <summary>
/// 表单弹窗信息。
/// </summary>
public class FormInfo
{
    public double? Width { get; set; }
    public bool SmallLabel { get; set; }
}

/// <summary>
/// 实体栏位特性。
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ColumnAttribute : Attribute
{
    public int Width { get; set; }
    public bool IsQuery { get; set; }
    public bool IsViewLink { get; set; }
}

/// <summary>
/// 页面菜单特性，指定父菜单、名称、图标和排序。
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class MenuAttribute(string parent, string name, string icon, int sort) : Attribute
{
    public string Parent { get; } = parent;
    public string Name { get; } = name;
    public string Icon { get; } = icon;
    public int Sort { get; } = sort;
}

/// <summary>
/// 页面操作按钮特性。
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class ActionAttribute : Attribute
{
    public string Name { get; set; }
    public string Icon { get; set; }
}

/// <summary>
/// 服务特性，标记的类注册到依赖注入。
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ServiceAttribute(ServiceLifetime lifetime = ServiceLifetime.Scoped) : Attribute
{
    public ServiceLifetime Lifetime { get; } = lifetime;
}

/// <summary>
/// WebApi特性，标记的服务通过HTTP提供。
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class WebApiAttribute : Attribute { }

/// <summary>
/// 客户端特性，标记的类为服务的HTTP客户端。
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ClientAttribute(ServiceLifetime lifetime = ServiceLifetime.Scoped) : Attribute
{
    public ServiceLifetime Lifetime { get; } = lifetime;
}

/// <summary>
/// 表单栏位特性，Type 为字段类型名称。
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class FormAttribute : Attribute
{
    public string Type { get; set; }
}

/// <summary>
/// 匿名访问特性，标记的页面无需登录。
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class AnonymousAttribute : Attribute { }

/// <summary>
/// 组件权限校验结果。
/// </summary>
public class ActiveInfo
{
    public bool IsValid { get; set; }
}

/// <summary>
/// 需要权限校验的组件。
/// </summary>
public interface IAuthComponent
{
    ActiveInfo ValidateAuth();
}

/// <summary>
/// 进程内事件总线。
/// </summary>
public static class EventBus
{
    /// <summary>
    /// 事件发布时调用。
    /// </summary>
    public static event Action<string, object> Published;

    /// <summary>
    /// 发布事件给进程内的订阅者。
    /// </summary>
    public static void Publish(string name, object data) => Published?.Invoke(name, data);
}

/// <summary>
/// 代码表缓存。
/// </summary>
public static class Cache
{
    private static readonly Dictionary<string, List<CodeInfo>> codes = [];

    /// <summary>
    /// 附加代码表，按类别替换已有代码。
    /// </summary>
    public static void AttachCodes(List<CodeInfo> items)
    {
        lock (codes)
        {
            foreach (var group in items.GroupBy(c => c.Category ?? ""))
                codes[group.Key] = group.ToList();
        }
    }

    /// <summary>
    /// 取得类别的代码表，不存在时返回空。
    /// </summary>
    public static List<CodeInfo> GetCodes(string category)
    {
        if (string.IsNullOrEmpty(category))
            return null;
        lock (codes)
            return codes.TryGetValue(category, out var items) ? items : null;
    }
}

static class Json
{
    internal static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);
}
