using Known;

namespace RenvaNo.Models;

/// <summary>
/// 首页信息类。
/// </summary>
public class HomeInfo
{
    /// <summary>
    /// 获取或设置用户访问菜单列表。
    /// </summary>
    public List<string>? VisitMenuIds { get; set; }

    /// <summary>
    /// 获取或设置统计信息。
    /// </summary>
    public StatisticsInfo? Statistics { get; set;}
}

/// <summary>
/// 数据统计信息类。
/// </summary>
public class StatisticsInfo
{
    /// <summary>
    /// 获取或设置用户数量。
    /// </summary>
    public int UserCount { get; set; }

    /// <summary>
    /// 获取或设置访问日志数量。
    /// </summary>
    public int LogCount { get; set; }

    /// <summary>
    /// 获取或设置访问日志统计数据。
    /// </summary>
    public ChartDataInfo[]? LogDatas { get; set; }
}
