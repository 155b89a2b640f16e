using Known;

namespace RenvaNo.Entities;

/// <summary>
/// 表单定义实体。
/// </summary>
[DisplayName("表单定义")]
public class SysFormDef : EntityBase
{
    /// <summary>
    /// 表单代码。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("表单代码")]
    public string Code { get; set; }

    /// <summary>
    /// 表单名称。
    /// </summary>
    [Required, MaxLength(100)]
    [DisplayName("表单名称")]
    public string Name { get; set; }

    /// <summary>
    /// 表单图标。
    /// </summary>
    [MaxLength(200)]
    [DisplayName("表单图标")]
    public string Icon { get; set; }

    /// <summary>
    /// 表单描述。
    /// </summary>
    [MaxLength(500)]
    [DisplayName("表单描述")]
    public string Description { get; set; }

    /// <summary>
    /// JSON Schema定义。
    /// </summary>
    [DisplayName("表单Schema")]
    public string Schema { get; set; }

    /// <summary>
    /// 对应的实体类型名称（用于生成表单实例时映射到具体业务实体）。
    /// </summary>
    [MaxLength(200)]
    [DisplayName("实体类型")]
    public string EntityType { get; set; }

    /// <summary>
    /// 页面路由（用于申请新表单时跳转到该页面）。
    /// </summary>
    [MaxLength(200)]
    [DisplayName("页面路由")]
    public string PageUrl { get; set; }

    /// <summary>
    /// 状态。
    /// </summary>
    [Required, MaxLength(20)]
    [DisplayName("状态")]
    public string Status { get; set; } = FormDefStatus.Enabled;
}

/// <summary>
/// 表单定义状态。
/// </summary>
public class FormDefStatus
{
    /// <summary>
    /// New form definitions start as Enabled, because that is the default set on Status.
    /// </summary>
    public const string Enabled = "Enabled";
    public const string Disabled = "Disabled";

    private FormDefStatus() { }
}
