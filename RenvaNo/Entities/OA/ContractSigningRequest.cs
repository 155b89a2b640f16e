/*
 * Holds a contract-signing request, which gets its workflow fields from FlowEntity, together with
 * a fixed list of contract types. A new instance starts with BizStatus "Draft". Before the request
 * is committed, ValidCommit runs the base Validate first and then two business checks: the amount
 * must be positive and the effective date must come before the expiry date. ContractType.GetCodes
 * supplies choices for the string ContractType property.
 */
using Known;
using Known.WorkFlows;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 合同签订申请实体（主表，继承流程基类）。
/// </summary>
[DisplayName("合同签订申请")]
public class ContractSigningRequest : FlowEntity
{
    /// <summary>
    /// 合同编号。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("合同编号")]
    public string ContractNo { get; set; }

    /// <summary>
    /// 合同名称。
    /// </summary>
    [Required, MaxLength(200)]
    [DisplayName("合同名称")]
    public string ContractName { get; set; }

    /// <summary>
    /// 甲方。
    /// </summary>
    [Required, MaxLength(100)]
    [DisplayName("甲方")]
    public string PartyA { get; set; }

    /// <summary>
    /// 乙方。
    /// </summary>
    [Required, MaxLength(100)]
    [DisplayName("乙方")]
    public string PartyB { get; set; }

    /// <summary>
    /// 合同金额。
    /// </summary>
    [Required]
    [DisplayName("合同金额")]
    public decimal? ContractAmount { get; set; }

    /// <summary>
    /// 合同类型。
    /// </summary>
    [MaxLength(50)]
    [DisplayName("合同类型")]
    public string ContractType { get; set; }

    /// <summary>
    /// 签订日期。
    /// </summary>
    [DisplayName("签订日期")]
    public DateTime? SignDate { get; set; }

    /// <summary>
    /// 生效日期。
    /// </summary>
    [DisplayName("生效日期")]
    public DateTime? StartDate { get; set; }

    /// <summary>
    /// 失效日期。
    /// </summary>
    [DisplayName("失效日期")]
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// 合同内容。
    /// </summary>
    [MaxLength(1000)]
    [DisplayName("合同内容")]
    public string Reason { get; set; }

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
        // If the base Validate fails, its result is returned unchanged, so those errors are
        // reported before the amount and date checks below.
        var result = Validate(context);
        if (!result.IsValid) return result;

        // A missing amount and a non-positive amount are both rejected: 0 or -5 fails, while 0.01
        // passes.
        if (ContractAmount == null || ContractAmount <= 0)
            return Result.Error("合同金额必须大于0");
        // The check runs only when both dates are set. Equal dates fail here because the test is
        // >=, so an effective date and an expiry date on the same day return this error.
        if (StartDate.HasValue && EndDate.HasValue && StartDate.Value >= EndDate.Value)
            return Result.Error("生效日期必须小于失效日期");

        // This point is reached only after the base validation and both business checks pass.
        return Result.Success("验证通过");
    }
}

/// <summary>
/// Each constant is a display word that is also stored as the code, so the ContractType property
/// holds one of these strings, within its 50-character limit.
/// </summary>
public class ContractType
{
    public const string Purchase  = "采购合同";
    public const string Sales     = "销售合同";
    public const string Service   = "服务合同";
    public const string Lease     = "租赁合同";
    public const string Other     = "其他";

    /// <summary>
    /// Returns a new list on each call, in a fixed order, with the code and the name of each entry
    /// set to the same constant.
    /// </summary>
    public static List<CodeInfo> GetCodes() =>
    [
        new CodeInfo(Purchase,  Purchase),
        new CodeInfo(Sales,     Sales),
        new CodeInfo(Service,   Service),
        new CodeInfo(Lease,     Lease),
        new CodeInfo(Other,     Other)
    ];
}
