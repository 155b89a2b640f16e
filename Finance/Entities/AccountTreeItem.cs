namespace Finance.Entities;

/// <summary>
/// 科目树节点。
/// </summary>
public class AccountTreeItem
{
    /// <summary>
    /// 科目标识。
    /// </summary>
    public string? Id { get; set; }

    /// <summary>
    /// 编码。
    /// </summary>
    public string? Code { get; set; }

    /// <summary>
    /// 名称。
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// 父科目标识。
    /// </summary>
    public string? ParentId { get; set; }

    /// <summary>
    /// 级次。
    /// </summary>
    public int Level { get; set; }

    /// <summary>
    /// 余额方向。
    /// </summary>
    public string? Direction { get; set; }

    /// <summary>
    /// 子节点。
    /// </summary>
    public List<AccountTreeItem> Children { get; set; } = [];
}
