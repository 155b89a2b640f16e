// Stand-in for the Known framework's data helper: the routes of the registered pages.
namespace Known.Helpers;

/// <summary>
/// 数据帮助类。
/// </summary>
public static class DataHelper
{
    /// <summary>
    /// 已注册的页面路由。
    /// </summary>
    public static List<MenuInfo> Routes => Config.GetMenus().Where(m => !string.IsNullOrEmpty(m.Url)).ToList();
}
