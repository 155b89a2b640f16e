using Known;
using Known.WorkFlows;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 出差申请实体（主表，继承流程基类）。
/// </summary>
[DisplayName("出差申请")]
public class BusinessTripRequest : FlowEntity
{
    /// <summary>
    /// 出差单号。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("出差单号")]
    public string TripNo { get; set; }

    /// <summary>
    /// 出差地点。
    /// </summary>
    [Required, MaxLength(200)]
    [DisplayName("出差地点")]
    public string Destination { get; set; }

    /// <summary>
    /// 开始日期。
    /// </summary>
    [Required]
    [DisplayName("开始日期")]
    public DateTime? StartDate { get; set; }

    /// <summary>
    /// 结束日期。
    /// </summary>
    [Required]
    [DisplayName("结束日期")]
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// 出差天数。
    /// </summary>
    [Required]
    [DisplayName("出差天数")]
    public decimal? Days { get; set; }

    /// <summary>
    /// 出差目的。
    /// </summary>
    [MaxLength(1000)]
    [DisplayName("出差目的")]
    public string Purpose { get; set; }

    /// <summary>
    /// 预计费用。
    /// </summary>
    [DisplayName("预计费用")]
    public decimal? EstimatedAmount { get; set; }

    /// <summary>
    /// 申请人。
    /// </summary>
    [MaxLength(50)]
    [DisplayName("申请人")]
    public string ApplyName { get; set; }

    /// <summary>
    /// 所属部门。
    /// </summary>
    [MaxLength(100)]
    [DisplayName("所属部门")]
    public string Department { get; set; }

    /// <summary>
    /// 业务状态。
    /// </summary>
    [DisplayName("状态")]
    public override string BizStatus { get; set; } = "Draft";

    /// <summary>
    /// 当前步骤。
    /// </summary>
    public override string CurrStep { get; set; }

    /// <summary>
    /// 当前处理人。
    /// </summary>
    public override string CurrBy { get; set; }

    /// <summary>
    /// 申请人。
    /// </summary>
    public override string ApplyBy { get; set; }

    /// <summary>
    /// 申请时间。
    /// </summary>
    public override DateTime? ApplyTime { get; set; }

    /// <summary>
    /// 审批人。
    /// </summary>
    public override string VerifyBy { get; set; }

    /// <summary>
    /// 审批时间。
    /// </summary>
    public override DateTime? VerifyTime { get; set; }

    /// <summary>
    /// 审批意见。
    /// </summary>
    public override string VerifyNote { get; set; }

    /// <summary>
    /// 附件。
    /// </summary>
    [DisplayName("附件")]
    public string Attachments { get; set; }

    /// <inheritdoc/>
    public override Result ValidCommit(Context context)
    {
        // Attribute checks such as Required and MaxLength run first, so the date and day rules
        // below only ever see a record that already passed them.
        var result = Validate(context);
        if (!result.IsValid) return result;

        // The order is checked only when both dates are set. The same day for start and end is
        // allowed, so a one-day trip passes.
        if (StartDate.HasValue && EndDate.HasValue && StartDate.Value > EndDate.Value)
            return Result.Error("开始日期不能大于结束日期");
        // Days is stored on its own and not worked out from the dates, so it can disagree with
        // them. Only null, zero and negative values are rejected, while fractions such as 0.5
        // pass.
        if (Days == null || Days <= 0)
            return Result.Error("出差天数必须大于0");

        // Failures return the first rule that fails, so a request with several problems reports
        // only one at a time.
        return Result.Success("验证通过");
    }
}
