using System.Collections.Generic;

namespace Finance.Entities;

/// <summary>
/// 多栏账结果，包含子科目列定义和行数据。
/// </summary>
public class MultiColumnResult
{
    /// <summary>
    /// 子科目列定义列表。
    /// </summary>
    public List<FinAccount> SubAccounts { get; set; } = [];

    /// <summary>
    /// 行数据列表，每行为一个 Dictionary。
    /// </summary>
    public List<Dictionary<string, object?>> Rows { get; set; } = [];
}
