using System.ComponentModel;

namespace Finance.Entities;

/// <summary>
/// 资产负债表结果项。
/// 一行包含资产侧和负债侧数据，支持年初/期末金额展示。
/// </summary>
public class BalanceSheetItem
{
    /// <summary>
    /// 资产项目名称。
    /// </summary>
    [DisplayName("资产")]
    [Column(Width = 200)]
    public string? AssetName { get; set; }

    /// <summary>
    /// 资产项目行号。
    /// </summary>
    [DisplayName("行次")]
    [Column(Width = 50)]
    public int AssetLine { get; set; }

    /// <summary>
    /// 资产项目期末余额。
    /// </summary>
    [DisplayName("期末余额")]
    [Column(Width = 120)]
    public decimal AssetEndBalance { get; set; }

    /// <summary>
    /// 资产项目年初余额。
    /// </summary>
    [DisplayName("年初余额")]
    [Column(Width = 120)]
    public decimal AssetBeginBalance { get; set; }

    /// <summary>
    /// 负债和所有者权益项目名称。
    /// </summary>
    [DisplayName("负债和所有者权益")]
    [Column(Width = 200)]
    public string? LiabilityName { get; set; }

    /// <summary>
    /// 负债项目行号。
    /// </summary>
    [DisplayName("行次")]
    [Column(Width = 50)]
    public int LiabilityLine { get; set; }

    /// <summary>
    /// 负债和所有者权益项目期末余额。
    /// </summary>
    [DisplayName("期末余额")]
    [Column(Width = 120)]
    public decimal LiabilityEndBalance { get; set; }

    /// <summary>
    /// 负债和所有者权益项目年初余额。
    /// </summary>
    [DisplayName("年初余额")]
    [Column(Width = 120)]
    public decimal LiabilityBeginBalance { get; set; }
}
