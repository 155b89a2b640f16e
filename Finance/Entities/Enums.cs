namespace Finance.Entities;

/// <summary>
/// 会计科目类别。
/// </summary>
public enum AccountCategory
{
    /// <summary>
    /// 资产类。
    /// </summary>
    Asset = 1,

    /// <summary>
    /// 负债类。
    /// </summary>
    Liability = 2,

    /// <summary>
    /// 权益类。
    /// </summary>
    Equity = 3,

    /// <summary>
    /// 成本类。
    /// </summary>
    Cost = 4,

    /// <summary>
    /// 损益类。
    /// </summary>
    ProfitLoss = 5,
}

/// <summary>
/// 凭证状态。
/// </summary>
public enum VoucherStatus
{
    /// <summary>
    /// 草稿。
    /// </summary>
    Draft = 0,

    /// <summary>
    /// 已审核。
    /// </summary>
    Approved = 1,

    /// <summary>
    /// 已记账。
    /// </summary>
    Posted = 2,
}
