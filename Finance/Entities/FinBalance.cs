using System.ComponentModel;

namespace Finance.Entities;

/// <summary>
/// 科目余额。
/// </summary>
[DisplayName("科目余额")]
public class FinBalance : EntityBase
{
    /// <summary>
    /// 科目。
    /// </summary>
    [DisplayName("科目")]
    public string? AccountId { get; set; }

    /// <summary>
    /// 科目名称。
    /// </summary>
    [DisplayName("科目名称")]
    public virtual string? AccountName { get; set; }

    /// <summary>
    /// 期间。
    /// </summary>
    [DisplayName("期间")]
    public string? PeriodId { get; set; }

    /// <summary>
    /// 年份。
    /// </summary>
    [DisplayName("年份"), Column(Width = 60, IsQuery = true)]
    public int Year { get; set; }

    /// <summary>
    /// 月份。
    /// </summary>
    [DisplayName("月份"), Column(Width = 60, IsQuery = true)]
    public int Month { get; set; }

    /// <summary>
    /// 期初借方。
    /// </summary>
    [DisplayName("期初借方"), Column(Width = 120)]
    public decimal OpeningDebit { get; set; }

    /// <summary>
    /// 期初贷方。
    /// </summary>
    [DisplayName("期初贷方"), Column(Width = 120)]
    public decimal OpeningCredit { get; set; }

    /// <summary>
    /// 本期借方。
    /// </summary>
    [DisplayName("本期借方"), Column(Width = 120)]
    public decimal CurrentDebit { get; set; }

    /// <summary>
    /// 本期贷方。
    /// </summary>
    [DisplayName("本期贷方"), Column(Width = 120)]
    public decimal CurrentCredit { get; set; }

    /// <summary>
    /// 本年累计借方。
    /// </summary>
    [DisplayName("本年累计借方"), Column(Width = 120)]
    public decimal YearDebit { get; set; }

    /// <summary>
    /// 本年累计贷方。
    /// </summary>
    [DisplayName("本年累计贷方"), Column(Width = 120)]
    public decimal YearCredit { get; set; }

    /// <summary>
    /// 期末借方。
    /// </summary>
    [DisplayName("期末借方"), Column(Width = 120)]
    public decimal ClosingDebit { get; set; }

    /// <summary>
    /// 期末贷方。
    /// </summary>
    [DisplayName("期末贷方"), Column(Width = 120)]
    public decimal ClosingCredit { get; set; }
}


/// <summary>
/// 期初余额。
/// </summary>
[DisplayName("期初余额")]
public class FinInitialBalance : EntityBase
{
    /// <summary>
    /// 会计科目。
    /// </summary>
    [Required, MaxLength(50), DisplayName("会计科目")]
    [Column(Width = 150)]
    public string? AccountId { get; set; }

    /// <summary>
    /// 年份。
    /// </summary>
    [Required, DisplayName("年份")]
    [Column(Width = 80)]
    public int Year { get; set; }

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
    /// 科目编码。
    /// </summary>
    [DisplayName("科目编码")]
    public string? AccountCode { get; set; }

    /// <summary>
    /// 科目名称。
    /// </summary>
    [DisplayName("科目名称")]
    public string? AccountName { get; set; }
}
