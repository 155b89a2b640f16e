using Known;
using Known.WorkFlows;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 用车申请实体
/// </summary>
[DisplayName("用车申请")]
public class VehicleUsageRequest : FlowEntity
{
    /// <summary>
    /// 用车单号
    /// </summary>
    [Required]
    [MaxLength(50)]
    [DisplayName("用车单号")]
    public string? VehicleNo { get; set; }

    /// <summary>
    /// 目的地
    /// </summary>
    [Required]
    [MaxLength(200)]
    [DisplayName("目的地")]
    public string? Destination { get; set; }

    /// <summary>
    /// 用车日期
    /// </summary>
    [Required]
    [DisplayName("用车日期")]
    public DateTime? UseDate { get; set; }

    /// <summary>
    /// 乘车人数
    /// </summary>
    [DisplayName("乘车人数")]
    public int? PassengerCount { get; set; }

    /// <summary>
    /// 用车事由
    /// </summary>
    [MaxLength(1000)]
    [DisplayName("用车事由")]
    public string? Purpose { get; set; }

    /// <summary>
    /// 联系电话
    /// </summary>
    [MaxLength(20)]
    [DisplayName("联系电话")]
    public string? Phone { get; set; }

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
