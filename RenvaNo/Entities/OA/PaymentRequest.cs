/*
 * Holds one payment request as a workflow entity: number, payee, bank details, amount, payment
 * type, contract, planned date, reason, applicant, department and attachments. It also overrides
 * the inherited flow fields, and a new instance starts with its business status set to "Draft".
 * Attributes mark the number, payee and amount as required and cap the text lengths. ValidCommit
 * first runs the base Validate and then requires a positive amount, returning the first failure.
 */
using Known;
using Known.WorkFlows;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 用款申请实体
/// </summary>
[DisplayName("用款申请")]
public class PaymentRequest : FlowEntity
{
    /// <summary>
    /// 付款单号
    /// </summary>
    [Required]
    [MaxLength(50)]
    [DisplayName("付款单号")]
    public string? PaymentNo { get; set; }

    /// <summary>
    /// 收款单位
    /// </summary>
    [Required]
    [MaxLength(200)]
    [DisplayName("收款单位")]
    public string? PayeeName { get; set; }

    /// <summary>
    /// 银行账号
    /// </summary>
    [MaxLength(50)]
    [DisplayName("银行账号")]
    public string? BankAccount { get; set; }

    /// <summary>
    /// 开户银行
    /// </summary>
    [MaxLength(200)]
    [DisplayName("开户银行")]
    public string? BankName { get; set; }

    /// <summary>
    /// 付款金额
    /// </summary>
    [Required]
    [DisplayName("付款金额")]
    public decimal? PaymentAmount { get; set; }

    /// <summary>
    /// 付款类型
    /// </summary>
    [MaxLength(50)]
    [DisplayName("付款类型")]
    public string? PaymentType { get; set; }

    /// <summary>
    /// 对应合同
    /// </summary>
    [MaxLength(200)]
    [DisplayName("对应合同")]
    public string? ContractName { get; set; }

    /// <summary>
    /// 计划付款日期
    /// </summary>
    [DisplayName("计划付款日期")]
    public DateTime? PlannedDate { get; set; }

    /// <summary>
    /// 付款事由
    /// </summary>
    [MaxLength(1000)]
    [DisplayName("付款事由")]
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
        // Base validation runs before the amount rule. A failed result comes back unchanged, so
        // the amount message appears only after the base checks pass.
        var result = Validate(context);
        if (!result.IsValid)
            return result;

        // Null, 0 and -100 are all rejected, while 0.01 passes. No upper limit is applied.
        if (PaymentAmount == null || PaymentAmount <= 0)
            return Result.Error("付款金额必须大于0");

        // Reached only when the base checks and the amount rule both pass.
        return Result.Success("验证通过");
    }
}
