using Known;

namespace RenvaNo.Entities;

/// <summary>
/// 权限数据实体（用于权限菜单与权限分配）。
/// </summary>
[DisplayName("系统权限")]
public class SysPermission : EntityBase
{
    /// <summary>
    /// 权限编码。
    /// </summary>
    [Required, MaxLength(100)]
    [Form]
    [Column(IsViewLink = true)]
    [DisplayName("编码")]
    public string Code { get; set; }

    /// <summary>
    /// 权限名称。
    /// </summary>
    [Required, MaxLength(200)]
    [Form]
    [Column]
    [DisplayName("名称")]
    public string Name { get; set; }

    /// <summary>
    /// 备注。
    /// </summary>
    [Form(Type = "TextArea")]
    [Column]
    [DisplayName("备注")]
    public string? Note { get; set; }
}
