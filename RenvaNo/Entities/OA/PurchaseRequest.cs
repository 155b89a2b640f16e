/*
 * Holds one purchase request as a workflow entity: number, item, quantity and unit, estimated
 * amount, purchase type, required date, supplier, reason, applicant, department and attachments.
 * It also overrides the inherited flow fields, and a new instance starts with its business status
 * set to "Draft". ValidCommit runs the base Validate, then the quantity rule, then the amount
 * rule. The first failure ends the call, so at most one message is reported.
 */
using Known;
using Known.WorkFlows;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 采购申请实体
/// </summary>
[DisplayName("采购申请")]
public class PurchaseRequest : FlowEntity
{
    /// <summary>
    /// 采购单号
    /// </summary>
    [Required]
    [MaxLength(50)]
    [DisplayName("采购单号")]
    public string? PurchaseNo { get; set; }

    /// <summary>
    /// 物品名称
    /// </summary>
    [Required]
    [MaxLength(200)]
    [DisplayName("物品名称")]
    public string? ItemName { get; set; }

    /// <summary>
    /// 数量
    /// </summary>
    [Required]
    [DisplayName("数量")]
    public int? Quantity { get; set; }

    /// <summary>
    /// 单位
    /// </summary>
    [MaxLength(20)]
    [DisplayName("单位")]
    public string? Unit { get; set; }

    /// <summary>
    /// 预估金额
    /// </summary>
    [Required]
    [DisplayName("预估金额")]
    public decimal? EstimatedAmount { get; set; }

    /// <summary>
    /// 采购类型
    /// </summary>
    [MaxLength(50)]
    [DisplayName("采购类型")]
    public string? PurchaseType { get; set; }

    /// <summary>
    /// 需求日期
    /// </summary>
    [DisplayName("需求日期")]
    public DateTime? RequiredDate { get; set; }

    /// <summary>
    /// 建议供应商
    /// </summary>
    [MaxLength(200)]
    [DisplayName("建议供应商")]
    public string? Supplier { get; set; }

    /// <summary>
    /// 采购事由
    /// </summary>
    [MaxLength(1000)]
    [DisplayName("采购事由")]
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
        // A failed base result is returned unchanged, and neither rule below is tried.
        var result = Validate(context);
        if (!result.IsValid)
            return result;

        // Quantity is checked before the amount. If both are invalid, for example quantity 0 and
        // amount -1, only the quantity message is returned.
        if (Quantity == null || Quantity <= 0)
            return Result.Error("数量必须大于0");

        // The estimate is checked alone, not against the quantity. Null, 0 or a negative value
        // fails, while 0.01 passes.
        if (EstimatedAmount == null || EstimatedAmount <= 0)
            return Result.Error("预估金额必须大于0");

        return Result.Success("验证通过");
    }
}
