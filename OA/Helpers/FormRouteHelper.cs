/*
 * Maps OA page routes to display names and to form codes, and builds the route drop-down list.
 * Lookups are exact, case-sensitive dictionary matches. The list starts with a blank entry, then
 * the fixed routes, then any extra OA or approval routes found in the DataHelper.Routes cache.
 */
namespace OA.Helpers;

/// <summary>
/// 已知功能路由映射工具
/// </summary>
public static class FormRouteHelper
{
    /// <summary>
    /// 路由到功能名称的映射
    /// </summary>
    private static readonly Dictionary<string, string> KnownRoutes = new()
    {
        ["/oa/apply"] = "OA申请门户",
        ["/oa/expense"] = "费用报销",
        ["/oa/trip"] = "出差申请",
        ["/oa/vehicle"] = "用车申请",
        ["/oa/seal"] = "用章申请",
        ["/oa/overtime"] = "加班申请",
        ["/oa/contract"] = "合同审批",
        ["/oa/purchase"] = "采购申请",
        ["/oa/recruitment"] = "招聘申请",
        ["/oa/meeting"] = "会议申请",
        ["/oa/leave"] = "请假申请"
    };

    /// <summary>
    /// 路由到表单编码的映射（用于工作流与表单关联）
    /// </summary>
    private static readonly Dictionary<string, string> RouteToCode = new()
    {
        ["/oa/expense"] = "Expense",
        ["/oa/trip"] = "BusinessTrip",
        ["/oa/vehicle"] = "VehicleUsage",
        ["/oa/seal"] = "SealUsage",
        ["/oa/overtime"] = "Overtime",
        ["/oa/contract"] = "Contract",
        ["/oa/purchase"] = "Purchase",
        ["/oa/recruitment"] = "Recruitment",
        ["/oa/meeting"] = "Meeting",
        ["/oa/leave"] = "Leave"
    };

    /// <summary>
    /// 根据路由获取对应的表单编码
    /// </summary>
    public static string? GetCodeByRoute(string? route)
    {
        // Null, empty or whitespace routes give null. Any route missing from RouteToCode also
        // gives null, including /oa/apply, which has a name but no form code.
        if (string.IsNullOrWhiteSpace(route)) return null;
        return RouteToCode.GetValueOrDefault(route);
    }

    /// <summary>
    /// 根据路由获取表单名称
    /// </summary>
    public static string? GetNameByRoute(string? route)
    {
        // Follows the same rules as GetCodeByRoute but reads the name table, so /oa/apply resolves
        // here even though it has no code.
        if (string.IsNullOrWhiteSpace(route)) return null;
        return KnownRoutes.GetValueOrDefault(route);
    }

    /// <summary>
    /// 获取所有已知功能路由的下拉选项
    /// </summary>
    public static List<Known.CodeInfo> GetRoutes()
    {
        // The entry with an empty code lets a caller choose no fixed route, so a dynamic form is
        // used instead.
        var items = new List<Known.CodeInfo>
        {
            new("", "（使用动态表单）")
        };

        foreach (var kvp in KnownRoutes)
        {
            items.Add(new Known.CodeInfo(kvp.Key, kvp.Value));
        }

        // 合并 DataHelper.Routes 缓存中已注册的 OA 相关路由
        var knownUrls = new HashSet<string>(KnownRoutes.Keys);
        foreach (var menu in Known.Helpers.DataHelper.Routes)
        {
            // knownUrls starts with the fixed routes and grows as cache entries are added, so a
            // URL that is already listed, or that repeats in the cache, appears only once.
            if (string.IsNullOrWhiteSpace(menu.Url) || knownUrls.Contains(menu.Url))
                continue;
            // 只合并 /oa/ 或 /approval/ 开头的路由
            if (menu.Url.StartsWith("/oa/") || menu.Url.StartsWith("/approval/"))
            {
                // A blank menu name falls back to the URL itself as the label.
                var name = !string.IsNullOrWhiteSpace(menu.Name) ? menu.Name : menu.Url;
                items.Add(new Known.CodeInfo(menu.Url, name));
                knownUrls.Add(menu.Url);
            }
        }

        return items;
    }
}
