using Known;
using Known.WorkFlows;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 用印申请实体
/// </summary>
[DisplayName("用印申请")]
public class SealUsageRequest : FlowEntity
{
    /// <summary>
    /// 用印单号
    /// </summary>
    [Required]
    [MaxLength(50)]
    [DisplayName("用印单号")]
    public string? SealNo { get; set; }

    /// <summary>
    /// 印章类型
    /// </summary>
    [Required]
    [MaxLength(50)]
    [DisplayName("印章类型")]
    public string? SealType { get; set; }

    /// <summary>
    /// 用印文件名称
    /// </summary>
    [Required]
    [MaxLength(200)]
    [DisplayName("用印文件")]
    public string? FileName { get; set; }

    /// <summary>
    /// 用印份数
    /// </summary>
    [DisplayName("用印份数")]
    public int? SealCount { get; set; }

    /// <summary>
    /// 用印事由
    /// </summary>
    [MaxLength(1000)]
    [DisplayName("用印事由")]
    public string? Purpose { get; set; }

    /// <summary>
    /// 申请人姓名
    /// </summary>
    [MaxLength(50)]
    [DisplayName("申请人")]
    public string? ApplyName { get; set; }

    /// <summary>
    /// 所属部门
    /// </summary>
    [MaxLength(100)]
    [DisplayName("所属部门")]
    public string? Department { get; set; }

    /// <inheritdoc />
    [DisplayName("状态")]
    public override string? BizStatus { get; set; } = "Draft";

    /// <inheritdoc />
    public override string? CurrStep { get; set; }

    /// <inheritdoc />
    public override string? CurrBy { get; set; }

    /// <inheritdoc />
    public override string? ApplyBy { get; set; }

    /// <inheritdoc />
    public override DateTime? ApplyTime { get; set; }

    /// <inheritdoc />
    public override string? VerifyBy { get; set; }

    /// <inheritdoc />
    public override DateTime? VerifyTime { get; set; }

    /// <inheritdoc />
    public override string? VerifyNote { get; set; }
}
