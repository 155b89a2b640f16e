/*
 * Maps OA page routes to display names and business codes, and builds the route picker list. The
 * picker list starts with an empty "dynamic form" entry, then adds the hard-coded routes. After
 * those come any other registered menu routes under /oa/ or /approval/, each added once.
 */
using Known;
using Known.Helpers;

namespace RenvaNo.Helpers;

public static class FormRouteHelper
{
    /// <summary>
    /// Route-to-name table. It has one more entry, "/oa/apply", than RouteToCode, so that route has
    /// a name but no code.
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
        ["/oa/leave"] = "请假申请",
    };

    /// <summary>
    /// Route-to-code table. Lookups use the default string comparer, so keys must match exactly,
    /// including case.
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
        ["/oa/leave"] = "Leave",
    };

    public static string GetCodeByRoute(string route)
    {
        // A blank route and an unknown route both give null. Callers must check for null despite
        // the non-nullable return type.
        if (string.IsNullOrWhiteSpace(route)) return null!;
        return RouteToCode.TryGetValue(route, out var code) ? code : null!;
    }

    public static string GetNameByRoute(string route)
    {
        if (string.IsNullOrWhiteSpace(route)) return null!;
        return KnownRoutes.TryGetValue(route, out var name) ? name : null!;
    }

    public static List<CodeInfo> GetRoutes()
    {
        // The empty code comes first so that choosing it means no fixed page and the dynamic form
        // is used.
        var items = new List<CodeInfo>
        {
            new("", "（使用动态表单）")
        };

        // 硬编码页面与中文名称
        foreach (var item in KnownRoutes)
        {
            items.Add(new CodeInfo(item.Key, item.Value));
        }

        // 其余已注册的 OA 与审批路由（去重）
        var added = new HashSet<string>(KnownRoutes.Keys);
        // Menu routes are checked against the HashSet. A URL already listed as a hard-coded route,
        // or repeated in the menu list, is skipped.
        foreach (var menu in DataHelper.Routes)
        {
            if (string.IsNullOrWhiteSpace(menu.Url) || added.Contains(menu.Url))
                continue;
            // Only URLs beginning with "/oa/" or "/approval/" are kept. Other menus are ignored.
            if (!menu.Url.StartsWith("/oa/") && !menu.Url.StartsWith("/approval/"))
                continue;

            // If the menu name is blank, the URL is shown as the label.
            var name = !string.IsNullOrWhiteSpace(menu.Name) ? menu.Name : menu.Url;
            items.Add(new CodeInfo(menu.Url, name));
            added.Add(menu.Url);
        }

        return items;
    }
}
