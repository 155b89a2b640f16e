/*
 * Holds one expense reimbursement form as a workflow entity: number, type, amount, reason,
 * applicant, department and attachments, plus the inherited flow fields it overrides. Attributes
 * on each property set the required flags, length limits and display names, and the number also
 * carries list-column settings. A new instance starts with its business status set to "Draft".
 * ValidCommit gates a commit by running the base Validate first and then the amount rule,
 * returning the first failure it meets.
 */
using Known;
using Known.WorkFlows;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 报销申请实体
/// </summary>
[DisplayName("报销申请")]
public class ExpenseReimbursement : FlowEntity
{
    /// <summary>
    /// 报销单号
    /// </summary>
    [Required]
    [MaxLength(50)]
    [DisplayName("报销单号")]
    [Column(Width = 250, IsQuery = true, IsViewLink = true)]
    public string? ExpNo { get; set; }

    /// <summary>
    /// 报销类型
    /// </summary>
    [Required]
    [MaxLength(50)]
    [DisplayName("报销类型")]
    public string? ExpType { get; set; }

    /// <summary>
    /// 报销金额
    /// </summary>
    [Required]
    [DisplayName("报销金额")]
    public decimal? Amount { get; set; }

    /// <summary>
    /// 报销事由
    /// </summary>
    [MaxLength(1000)]
    [DisplayName("报销事由")]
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
        // A failed base result is handed back unchanged, so the amount rule runs only on data that
        // already passed it.
        var result = Validate(context);
        if (!result.IsValid)
            return result;

        // Null, 0 and -5 all fail here, while 0.01 passes.
        if (Amount == null || Amount <= 0)
            return Result.Error("报销金额必须大于0");

        return Result.Success("验证通过");
    }
}
