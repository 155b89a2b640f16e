using System.ComponentModel;

namespace Finance.Entities;

/// <summary>
/// 凭证分录。
/// </summary>
[DisplayName("凭证分录")]
public class FinVoucherEntry : EntityBase
{
    /// <summary>
    /// 凭证。
    /// </summary>
    [DisplayName("凭证")]
    public string? VoucherId { get; set; }

    /// <summary>
    /// 会计科目。
    /// </summary>
    [Required, DisplayName("会计科目"), Column(Width = 150, IsQuery = true)]
    public string? AccountId { get; set; }

    /// <summary>
    /// 摘要。
    /// </summary>
    [MaxLength(200), DisplayName("摘要"), Column(Width = 200)]
    public string? Summary { get; set; }

    /// <summary>
    /// 借方金额。
    /// </summary>
    [DisplayName("借方金额"), Column(Width = 120)]
    public decimal DebitAmount { get; set; }

    /// <summary>
    /// 贷方金额。
    /// </summary>
    [DisplayName("贷方金额"), Column(Width = 120)]
    public decimal CreditAmount { get; set; }

    /// <summary>
    /// 数量。
    /// </summary>
    [DisplayName("数量"), Column(Width = 80)]
    public decimal? Quantity { get; set; }

    /// <summary>
    /// 单价。
    /// </summary>
    [DisplayName("单价"), Column(Width = 80)]
    public decimal? UnitPrice { get; set; }

    /// <summary>
    /// 排序。
    /// </summary>
    [DisplayName("排序"), Column(Width = 50)]
    public int SortOrder { get; set; }

    /// <summary>
    /// 科目名称。
    /// </summary>
    [DisplayName("科目名称")]
    public virtual string? AccountName { get; set; }

    /// <summary>
    /// 凭证日期。
    /// </summary>
    [DisplayName("凭证日期")]
    public virtual DateTime? VoucherDate { get; set; }

    /// <summary>
    /// 凭证号。
    /// </summary>
    [DisplayName("凭证号")]
    public virtual string? VoucherNo { get; set; }
}
