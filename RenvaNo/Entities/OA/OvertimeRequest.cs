/*
 * Holds one overtime request as a workflow entity: number, date, start and end time, hours,
 * reason, applicant and department, plus the overridden flow fields. A new instance starts with
 * its business status set to "Draft". ValidCommit runs the base Validate, then the time-order
 * rule, then the hours rule, and returns the first failure.
 */
using Known;
using Known.WorkFlows;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 加班申请实体
/// </summary>
[DisplayName("加班申请")]
public class OvertimeRequest : FlowEntity
{
    /// <summary>
    /// 加班单号
    /// </summary>
    [Required]
    [MaxLength(50)]
    [DisplayName("加班单号")]
    public string? OvertimeNo { get; set; }

    /// <summary>
    /// 加班日期
    /// </summary>
    [Required]
    [DisplayName("加班日期")]
    public DateTime? OvertimeDate { get; set; }

    /// <summary>
    /// 开始时间
    /// </summary>
    [Required]
    [DisplayName("开始时间")]
    public DateTime? StartTime { get; set; }

    /// <summary>
    /// 结束时间
    /// </summary>
    [Required]
    [DisplayName("结束时间")]
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// 加班时长
    /// </summary>
    [Required]
    [DisplayName("加班时长")]
    public decimal? Hours { get; set; }

    /// <summary>
    /// 加班原因
    /// </summary>
    [MaxLength(1000)]
    [DisplayName("加班原因")]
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

    /// <summary>
    /// 数据验证。
    /// </summary>
    /// <param name="context">上下文对象。</param>
    public override Result ValidCommit(Context context)
    {
        // A failed base result is returned as is, so the two rules below see only data that passed
        // it.
        var result = Validate(context);
        if (!result.IsValid)
            return result;

        // The comparison is strict: 18:00 to 18:00 fails and 18:00 to 20:00 passes. The rule is
        // skipped when either time is null.
        if (StartTime != null && EndTime != null && StartTime >= EndTime)
            return Result.Error("结束时间必须大于开始时间");

        // Hours is not derived from the time span, so 2 passes even for an 18:00 to 21:00 span.
        // Null, 0 or a negative value fails.
        if (Hours == null || Hours <= 0)
            return Result.Error("加班时长必须大于0");

        return Result.Success("验证通过");
    }
}
