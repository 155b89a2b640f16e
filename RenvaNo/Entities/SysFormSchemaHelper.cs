using Known;
using System.Text.Json;

namespace RenvaNo.Entities;

/// <summary>
/// 表单字段定义，用于表单设计器的 Schema 序列化。
/// </summary>
public class FormFieldSchema
{
    /// <summary>
    /// 序号。
    /// </summary>
    [Column(Width = 120)]
    [DisplayName("序号")]
    public int Order { get; set; }

    /// <summary>
    /// 所在行。
    /// </summary>
    [Column(Width = 80)]
    [DisplayName("行号")]
    public int Row { get; set; } = 1;

    /// <summary>
    /// 所在列。
    /// </summary>
    [Column(Width = 80)]
    [DisplayName("列号")]
    public int Column { get; set; } = 1;

    /// <summary>
    /// 列宽（栅格数），默认12。
    /// </summary>
    [DisplayName("列宽")]
    public int Span { get; set; } = 12;

    /// <summary>
    /// 字段编号。
    /// </summary>
    [Column(Width = 120)]
    [DisplayName("字段编号")]
    public string Id { get; set; }

    /// <summary>
    /// 字段名称。
    /// </summary>
    [Column(Width = 120)]
    [DisplayName("字段名称")]
    public string Label { get; set; }

    /// <summary>
    /// 字段类型，默认 Text。
    /// </summary>
    [DisplayName("字段类型")]
    public string Type { get; set; } = "Text";

    /// <summary>
    /// 是否必填。
    /// </summary>
    [DisplayName("必填")]
    public bool Required { get; set; }

    /// <summary>
    /// 占位提示。
    /// </summary>
    [Column(Width = 120)]
    [DisplayName("占位文本")]
    public string Placeholder { get; set; }

    /// <summary>
    /// 多行文本行数。
    /// </summary>
    [Column(Width = 120)]
    [DisplayName("行数")]
    public int Rows { get; set; } = 3;

    /// <summary>
    /// 默认值。
    /// </summary>
    [Column(Width = 120)]
    [DisplayName("默认值")]
    public string DefaultValue { get; set; }

    /// <summary>
    /// 文本最大长度。
    /// </summary>
    [Column(Width = 120)]
    [DisplayName("最大长度")]
    public int MaxLength { get; set; }

    /// <summary>
    /// 下拉选项，格式：display=code，换行分隔。
    /// </summary>
    [Column(Width = 120)]
    [DisplayName("选项")]
    public string Options { get; set; }

    /// <summary>
    /// 获取下拉选项的代码值列表。解析 <see cref="Options"/> 字段，
    /// 每行格式：display=code，无等号时代码与名称相同。
    /// </summary>
    /// <returns>选项列表，未设置选项时返回 null。</returns>
    public List<CodeInfo> GetOptionCodes()
    {
        // This returns null, not an empty list, when no options are set. Callers have to check for
        // null.
        if (string.IsNullOrWhiteSpace(Options)) return null;

        var result = new List<CodeInfo>();
        // Splitting on '\n' leaves '\r' on CRLF input, and Trim removes it. Lines made only of
        // spaces are skipped.
        foreach (var line in Options.Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            var trimmed = line.Trim();
            if (string.IsNullOrWhiteSpace(trimmed)) continue;

            // The line is split at the first '=' only, so "A=B=C" gives display "A" and code
            // "B=C". A line with no '=' uses its whole text as both display and code.
            var parts = trimmed.Split('=', 2);
            if (parts.Length == 2)
                result.Add(new CodeInfo(parts[0].Trim(), parts[1].Trim()));
            else
                result.Add(new CodeInfo(trimmed, trimmed));
        }
        return result;
    }
}

/// <summary>
/// 表单 Schema JSON 序列化/反序列化辅助类。
/// </summary>
public static class FormFieldSchemaHelper
{
    /// <summary>
    /// 解析 Schema JSON 为字段列表。
    /// </summary>
    public static List<FormFieldSchema> Parse(string schemaJson)
    {
        // Empty or blank input and the literal "[]" all give a new empty list, and the JSON parser
        // is skipped for them.
        if (string.IsNullOrWhiteSpace(schemaJson) || schemaJson == "[]")
            return [];
        try
        {
            // Deserialize returns null for the JSON literal "null", and that case is turned into
            // an empty list. Property names must match the case used in the class.
            return JsonSerializer.Deserialize<List<FormFieldSchema>>(schemaJson) ?? [];
        }
        catch
        {
            // Any malformed schema is quietly treated as having no fields, so a corrupt Schema
            // shows up as an empty form instead of an error.
            return [];
        }
    }

    /// <summary>
    /// 将字段列表序列化为 Schema JSON。
    /// </summary>
    public static string Serialize(List<FormFieldSchema> fields)
    {
        // A null input is written as "[]", which Parse treats as empty, so the two methods
        // round-trip.
        return JsonSerializer.Serialize(fields ?? []);
    }
}
