/*
 * Holds one recruitment request as a workflow entity: number, position, headcount, position type,
 * urgency, required date, job description, requirements, salary range, reason, department,
 * applicant and attachments. It also overrides the inherited flow fields, and a new instance
 * starts with its business status set to "Draft". Attributes mark the number, position and
 * headcount as required and set the length caps. ValidCommit runs the base Validate and then
 * requires a positive headcount, returning the first failure it finds.
 */
using Known;
using Known.WorkFlows;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 招聘申请实体
/// </summary>
[DisplayName("招聘申请")]
public class RecruitmentRequest : FlowEntity
{
    /// <summary>
    /// 招聘单号
    /// </summary>
    [Required]
    [MaxLength(50)]
    [DisplayName("招聘单号")]
    public string? RecruitNo { get; set; }

    /// <summary>
    /// 职位名称
    /// </summary>
    [Required]
    [MaxLength(100)]
    [DisplayName("职位名称")]
    public string? PositionName { get; set; }

    /// <summary>
    /// 招聘人数
    /// </summary>
    [Required]
    [DisplayName("招聘人数")]
    public int? Headcount { get; set; }

    /// <summary>
    /// 职位类型
    /// </summary>
    [MaxLength(50)]
    [DisplayName("职位类型")]
    public string? PositionType { get; set; }

    /// <summary>
    /// 紧急程度
    /// </summary>
    [MaxLength(50)]
    [DisplayName("紧急程度")]
    public string? Urgency { get; set; }

    /// <summary>
    /// 期望到岗日期
    /// </summary>
    [DisplayName("期望到岗日期")]
    public DateTime? RequiredDate { get; set; }

    /// <summary>
    /// 职位描述
    /// </summary>
    [MaxLength(2000)]
    [DisplayName("职位描述")]
    public string? JobDescription { get; set; }

    /// <summary>
    /// 任职要求
    /// </summary>
    [MaxLength(2000)]
    [DisplayName("任职要求")]
    public string? Requirements { get; set; }

    /// <summary>
    /// 薪资范围
    /// </summary>
    [MaxLength(100)]
    [DisplayName("薪资范围")]
    public string? SalaryRange { get; set; }

    /// <summary>
    /// 招聘原因
    /// </summary>
    [MaxLength(1000)]
    [DisplayName("招聘原因")]
    public string? Reason { get; set; }

    /// <summary>
    /// 需求部门
    /// </summary>
    [MaxLength(100)]
    [DisplayName("需求部门")]
    public string? Department { get; set; }

    /// <summary>
    /// 申请人姓名
    /// </summary>
    [MaxLength(50)]
    [DisplayName("申请人")]
    public string? ApplyName { get; set; }

    /// <summary>
    /// 附件
    /// </summary>
    [DisplayName("附件")]
    public string? Attachments { get; set; }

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
        // Base validation runs first. If it is not valid, its result is returned as is and the
        // headcount rule is skipped.
        var result = Validate(context);
        if (!result.IsValid)
            return result;

        // Null, 0 and -2 are rejected, while 1 passes. No upper bound is applied to the headcount.
        if (Headcount == null || Headcount <= 0)
            return Result.Error("招聘人数必须大于0");

        // Success is returned only after the base checks and the headcount rule have both passed.
        return Result.Success("验证通过");
    }
}
