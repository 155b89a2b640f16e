using Known;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace OA.Entities;

/// <summary>
/// 表单定义信息
/// </summary>
[DisplayName("表单定义")]
public class SysFormDef : EntityBase
{
    /// <summary>
    /// 表单定义
    /// </summary>
    public SysFormDef() { }

    /// <summary>
    /// 表单代码
    /// </summary>
    [DisplayName("表单代码"), Required, MaxLength(50)]
    public string? Code { get; set; }

    /// <summary>
    /// 表单名称
    /// </summary>
    [DisplayName("表单名称"), Required, MaxLength(100)]
    public string? Name { get; set; }

    /// <summary>
    /// 图标
    /// </summary>
    [DisplayName("表单图标"), MaxLength(200)]
    public string? Icon { get; set; }

    /// <summary>
    /// 描述
    /// </summary>
    [DisplayName("表单描述"), MaxLength(500)]
    public string? Description { get; set; }

    /// <summary>
    /// 表单结构
    /// </summary>
    [DisplayName("表单Schema")]
    public string? Schema { get; set; }

    /// <summary>
    /// 实体类型
    /// </summary>
    [DisplayName("实体类型"), MaxLength(200)]
    public string? EntityType { get; set; }

    /// <summary>
    /// 页面路由
    /// </summary>
    [DisplayName("页面路由"), MaxLength(200)]
    public string? PageUrl { get; set; }

    /// <summary>
    /// 状态（Enabled/Disabled）
    /// </summary>
    [DisplayName("状态"), Required, MaxLength(20)]
    public string Status { get; set; } = FormDefStatus.Enabled;
}

/// <summary>
/// 表单定义状态常量
/// </summary>
public class FormDefStatus
{
    /// <summary>
    /// The private constructor keeps this a holder of constants only; Status accepts any string up
    /// to 20 characters, so these two values are a convention rather than a checked rule.
    /// </summary>
    private FormDefStatus() { }

    /// <summary>
    /// 启用
    /// </summary>
    public const string Enabled = "Enabled";
    /// <summary>
    /// 禁用
    /// </summary>
    public const string Disabled = "Disabled";
}
