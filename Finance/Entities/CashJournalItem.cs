using System.ComponentModel;

namespace Finance.Entities;

/// <summary>
/// 现金日记账项。
/// </summary>
public class CashJournalItem
{
    /// <summary>
    /// 日期。
    /// </summary>
    [DisplayName("日期")]
    [Column(Width = 100)]
    public DateTime? VoucherDate { get; set; }

    /// <summary>
    /// 凭证号。
    /// </summary>
    [DisplayName("凭证号")]
    [Column(Width = 130)]
    public string? VoucherNo { get; set; }

    /// <summary>
    /// 科目。
    /// </summary>
    [DisplayName("科目")]
    [Column(Width = 120)]
    public string? AccountName { get; set; }

    /// <summary>
    /// 摘要。
    /// </summary>
    [DisplayName("摘要")]
    [Column(Width = 200)]
    public string? Summary { get; set; }

    /// <summary>
    /// 对方科目。
    /// </summary>
    [DisplayName("对方科目")]
    [Column(Width = 150)]
    public string? CounterpartName { get; set; }

    /// <summary>
    /// 借方金额。
    /// </summary>
    [DisplayName("借方金额")]
    [Column(Width = 120)]
    public decimal DebitAmount { get; set; }

    /// <summary>
    /// 贷方金额。
    /// </summary>
    [DisplayName("贷方金额")]
    [Column(Width = 120)]
    public decimal CreditAmount { get; set; }

    /// <summary>
    /// 余额。
    /// </summary>
    [DisplayName("余额")]
    [Column(Width = 120)]
    public decimal Balance { get; set; }
}
