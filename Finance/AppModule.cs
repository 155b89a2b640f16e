/*
 * Registers the finance module with the application: adds this assembly through Config.AddModule,
 * optionally a top-level menu, five submenus under it and the module stylesheet.
 */
using Finance.Entities;
using Known.Components;
using Known.Extensions;

namespace Finance;

public static class AppModule
{
    /// <summary>
    /// 添加财务管理模块。
    /// </summary>
    /// <param name="services">服务对象。</param>
    public static void AddFinance(this IServiceCollection services)
    {
        //注册模块到应用程序
        Config.AddModule(typeof(AppModule).Assembly, true);

        // The "TopFinance" entry is added only when the app uses top menus, but the five submenus
        // below are added either way.
        if (Config.App.IsTopMenu)
        {
            //添加财务管理模块顶级菜单
            Config.Modules.AddItem("0", "TopFinance", "财务管理", "bank", 3);
        }

        //添加财务管理模块子菜单
        Config.Modules.AddItem("TopFinance", "KJGL", "基础设置", "setting", 1);
        Config.Modules.AddItem("TopFinance", "PZGL", "凭证管理", "file-text", 2);
        Config.Modules.AddItem("TopFinance", "ZBGL", "账簿管理", "book", 3);
        Config.Modules.AddItem("TopFinance", "CWBB", "财务报表", "bar-chart", 4);
        Config.Modules.AddItem("TopFinance", "QMCL", "期末处理", "rollback", 5);

        //添加财务管理模块CSS样式表
        KStyleSheet.AddStyle("_content/Finance/css/finance.css");
    }
}
