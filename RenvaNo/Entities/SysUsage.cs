using Known;

namespace RenvaNo.Entities;

/// <summary>
/// 系统使用说明实体（树形结构，支持父子关系）。
/// </summary>
[DisplayName("使用说明")]
public class SysUsage : EntityBase
{
    /// <summary>
    /// 标题。
    /// </summary>
    [Required, MaxLength(200)]
    [Form]
    [Column]
    [DisplayName("标题")]
    public string Title { get; set; }

    /// <summary>
    /// 上级ID（为空表示顶级节点）。
    /// </summary>
    [MaxLength(50)]
    [Column]
    [DisplayName("上级ID")]
    public string? ParentId { get; set; }

    /// <summary>
    /// 内容。
    /// </summary>
    [Form(Type = "TextArea")]
    [Column]
    [DisplayName("内容")]
    public string? Content { get; set; }

    /// <summary>
    /// 排序。
    /// </summary>
    [Column]
    [DisplayName("排序")]
    public int Sort { get; set; }
}
