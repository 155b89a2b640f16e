using System.ComponentModel;

namespace Finance.Entities;

/// <summary>
/// 利润表结果项。
/// </summary>
public class IncomeSheetItem
{
    /// <summary>
    /// 项目名称。
    /// </summary>
    [DisplayName("项目")]
    [Column(Width = 200)]
    public string? ItemName { get; set; }

    /// <summary>
    /// 行号。
    /// </summary>
    [DisplayName("行次")]
    [Column(Width = 50)]
    public int LineNo { get; set; }

    /// <summary>
    /// 本期金额。
    /// </summary>
    [DisplayName("本期金额")]
    [Column(Width = 120)]
    public decimal CurrentAmount { get; set; }

    /// <summary>
    /// 本年累计金额。
    /// </summary>
    [DisplayName("本年累计")]
    [Column(Width = 120)]
    public decimal YearAmount { get; set; }
}
