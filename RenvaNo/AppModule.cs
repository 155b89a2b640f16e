using Known;
using Known.Blazor;
using Known.Components;
using Known.Extensions;
using Known.Pages.Home;
using Microsoft.Extensions.DependencyInjection;
using RenvaNo.Entities;

namespace RenvaNo;

/// <summary>
/// 应用程序-模块。
/// </summary>
public static class AppModule
{
    /// <summary>
    /// 添加应用程序模块
    /// </summary>
    public static void AddRenvaNo(this IServiceCollection services)
    {
        //✅使用自动服务注入或手动添加服务代码（约定服务实现类）
        Config.AddModule(typeof(AppModule).Assembly);//第二个参数是服务有接口时可设置false,根据实际情况处理
        //添加顶级菜单
        if (Config.App.IsTopMenu)
        {
            // The menu items below use "Topzonghe" as their parent, but that group is only added
            // when top menus are enabled.
            Config.Modules.AddItem("0", "Topzonghe", "综合", "block", 4);
        }
        //添加菜单
        Config.Modules.AddItem("Topzonghe", RenvaNoConstant.SPGL, "审批管理", "appstore", 1);
        Config.Modules.AddItem("Topzonghe", RenvaNoConstant.OABG, "OA表格", "appstore", 2);
        Config.Modules.AddItem("Topzonghe", RenvaNoConstant.DatabaseCenter, "数据库", "appstore", 10);
        // Chat hangs off the root "0", not the "Topzonghe" group, so it never depends on the group
        // above.
        Config.Modules.AddItem("0", RenvaNoConstant.InternalChat, "站内聊天", "message", 13);
        Config.Modules.AddItem("Topzonghe", RenvaNoConstant.Usage, "使用说明", "book", 12);
        UIConfig.UserFormShowFooter = true;
        // Stylesheets and scripts load from the static assets under _content/RenvaNo, and they are
        // registered on every call.
        KStyleSheet.AddStyle("_content/RenvaNo/css/web.css");
        KStyleSheet.AddStyle("_content/RenvaNo/css/screen.css");
        KStyleSheet.AddStyle("_content/RenvaNo/css/usage.css");
        KStyleSheet.AddStyle("_content/RenvaNo/css/chat.css");
        KScript.AddScript("_content/RenvaNo/js/china.js");
        KScript.AddScript("_content/RenvaNo/js/area_echarts.js");
        KScript.AddScript("_content/RenvaNo/js/js.js");
        KScript.AddScript("_content/RenvaNo/js/internal-chat.js");
        KScript.AddScript("_content/RenvaNo/js/ant-fix.js");

        // 按已停用的表单定义隐藏对应菜单
        var existingOnAdmin = CoreConfig.OnAdmin;
        // The earlier OnAdmin is captured and run first, so it stays in effect and menus it adds
        // are filtered too. Only forms whose Status is exactly "Disabled" hide menus.
        CoreConfig.OnAdmin = async (db, info) =>
        {
            if (existingOnAdmin != null) await existingOnAdmin(db, info);
            var forms = await db.QueryListAsync<SysFormDef>(f => f.Status == "Disabled");
            HashSet<string> disabledUrls = [.. forms.Where(d => !string.IsNullOrWhiteSpace(d.PageUrl)).Select(d => d.PageUrl!)];
            if (disabledUrls.Count > 0)
                info.UserMenus?.RemoveAll(m => disabledUrls.Contains(m.Url));
        };
    }
}
