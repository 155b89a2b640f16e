/*
 * Holds one leave request as a workflow entity: number, leave type, date range, day count, reason,
 * applicant details, phone and attachments. It also overrides the inherited flow fields, each with
 * a display name. Attributes mark the required fields and length limits, and a new instance starts
 * with its business status set to "Draft". ValidCommit runs the base Validate and then checks the
 * date order and the day count, stopping at the first failure. Only one error message is ever
 * returned.
 */
using Known;
using Known.WorkFlows;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 请假单实体
/// </summary>
[DisplayName("请假单")]
public class LeaveRequest : FlowEntity
{
    /// <summary>
    /// 请假单号
    /// </summary>
    [Required]
    [MaxLength(50)]
    [DisplayName("请假单号")]
    public string? LeaveNo { get; set; }

    /// <summary>
    /// 请假类型
    /// </summary>
    [Required]
    [MaxLength(20)]
    [DisplayName("请假类型")]
    public string? LeaveType { get; set; }

    /// <summary>
    /// 开始日期
    /// </summary>
    [Required]
    [DisplayName("开始日期")]
    public DateTime? StartDate { get; set; }

    /// <summary>
    /// 结束日期
    /// </summary>
    [Required]
    [DisplayName("结束日期")]
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// 请假天数
    /// </summary>
    [Required]
    [DisplayName("请假天数")]
    public decimal? Days { get; set; }

    /// <summary>
    /// 请假原因
    /// </summary>
    [Required]
    [MaxLength(500)]
    [DisplayName("请假原因")]
    public string? Reason { get; set; }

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

    /// <summary>
    /// 联系电话
    /// </summary>
    [MaxLength(20)]
    [DisplayName("联系电话")]
    public string? Phone { get; set; }

    /// <summary>
    /// 附件
    /// </summary>
    [DisplayName("附件")]
    public string? Attachments { get; set; }

    /// <inheritdoc />
    [DisplayName("状态")]
    public override string? BizStatus { get; set; } = "Draft";

    /// <inheritdoc />
    [DisplayName("当前步骤")]
    public override string? CurrStep { get; set; }

    /// <inheritdoc />
    [DisplayName("当前处理人")]
    public override string? CurrBy { get; set; }

    /// <inheritdoc />
    [DisplayName("申请人账号")]
    public override string? ApplyBy { get; set; }

    /// <inheritdoc />
    [DisplayName("申请时间")]
    public override DateTime? ApplyTime { get; set; }

    /// <inheritdoc />
    [DisplayName("审核人")]
    public override string? VerifyBy { get; set; }

    /// <inheritdoc />
    [DisplayName("审核时间")]
    public override DateTime? VerifyTime { get; set; }

    /// <inheritdoc />
    [DisplayName("审核意见")]
    public override string? VerifyNote { get; set; }

    /// <summary>
    /// 数据验证。
    /// </summary>
    /// <param name="context">上下文对象。</param>
    public override Result ValidCommit(Context context)
    {
        // A failed base result is returned as is, and no later rule is tried.
        var result = Validate(context);
        if (!result.IsValid)
            return result;

        // This rule only applies when both dates are set. Equal dates pass, so a single-day leave
        // from the 3rd to the 3rd is valid, while a start on the 5th with an end on the 3rd is
        // rejected.
        if (StartDate != null && EndDate != null && StartDate > EndDate)
            return Result.Error("开始日期不能大于结束日期");

        // Days is not compared with the date span, so 0.5 passes for any range. A null, zero or
        // negative value fails.
        if (Days == null || Days <= 0)
            return Result.Error("请假天数必须大于0");

        return Result.Success("验证通过");
    }
}
