using System.ComponentModel;

namespace Finance.Entities;

/// <summary>
/// 试算平衡表明细。
/// </summary>
public class TrialBalanceItem
{
    /// <summary>
    /// 科目编码。
    /// </summary>
    [DisplayName("科目编码"), Column(Width = 120)]
    public string? Code { get; set; }

    /// <summary>
    /// 科目名称。
    /// </summary>
    [DisplayName("科目名称"), Column(Width = 150)]
    public string? Name { get; set; }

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
    [DisplayName("本年借方"), Column(Width = 120)]
    public decimal YearDebit { get; set; }

    /// <summary>
    /// 本年累计贷方。
    /// </summary>
    [DisplayName("本年贷方"), Column(Width = 120)]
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
