namespace Finance.Entities;

/// <summary>
/// 凭证导入校验结果项。
/// </summary>
public class VoucherImportItem
{
    /// <summary>
    /// 凭证分组标识。
    /// </summary>
    public int GroupId { get; set; }

    /// <summary>
    /// 摘要。
    /// </summary>
    public string? Summary { get; set; }

    /// <summary>
    /// 科目名称。
    /// </summary>
    public string? AccountName { get; set; }

    /// <summary>
    /// 科目标识。
    /// </summary>
    public string? AccountId { get; set; }

    /// <summary>
    /// 借方金额。
    /// </summary>
    public decimal DebitAmount { get; set; }

    /// <summary>
    /// 贷方金额。
    /// </summary>
    public decimal CreditAmount { get; set; }

    /// <summary>
    /// 校验错误信息，为空表示有效。
    /// </summary>
    public string? Error { get; set; }

    /// <summary>
    /// 当前行是否校验通过。
    /// </summary>
    public bool IsValid => string.IsNullOrEmpty(Error);
}
