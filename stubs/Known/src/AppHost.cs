// Stand-in for the Known framework: service registration (framework services, the [Service]
// classes of the registered modules), the install of tables, company and admin, and the root
// components (App, Routes). Written from the callers in this repository.
using System.Reflection;
using AntDesign;
using Known.Blazor;
using Known.Data;
using Known.Entities;
using Known.Models;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace Known
{
    /// <summary>
    /// 框架服务注册和安装。
    /// </summary>
    public static class KnownExtension
    {
        /// <summary>
        /// 注册框架服务和已注册模块中标记 [Service] 的服务。
        /// </summary>
        public static IServiceCollection AddKnown(this IServiceCollection services)
        {
            services.AddAntDesign();
            services.AddScoped(sp => new Context { CurrentUser = SignIn.GetUser() });
            services.AddScoped<UIService>();
            services.AddScoped<JSService>();
            services.AddScoped<Known.Services.INotifyService, NotifyService>();
            foreach (var type in Config.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.GetCustomAttribute<ServiceAttribute>() != null))
            {
                services.AddTransient(type);
                foreach (var face in type.GetInterfaces().Where(i => i != typeof(IService)))
                    services.AddTransient(face, type);
            }
            return services;
        }

        /// <summary>
        /// 首次启动时安装：创建所有实体表，添加公司和管理员，并执行安装钩子；返回是否为首次安装。
        /// 每次启动都会补建缺少的表和栏位。
        /// </summary>
        public static async Task<bool> InstallAsync(InstallInfo info, params Func<Database, InstallInfo, SystemInfo, Task>[] onInstalls)
        {
            var db = new Database();
            foreach (var type in Database.GetEntityTypes())
                await db.CreateTableAsync(type);
            SignIn.AdminName = info.AdminName;
            if (await db.ScalarAsync<int>("select count(*) from [SysUser] where UserName=@AdminName", new { info.AdminName }) > 0)
                return false;

            var sys = new SystemInfo { CompNo = info.CompNo, CompName = info.CompName, AppName = Config.App.Name };
            var admin = new SysUser { UserName = info.AdminName, Name = "管理员", Role = "管理员", AppId = Config.App.Id, CompNo = info.CompNo };
            db.User = new UserInfo { UserName = info.AdminName, CompNo = info.CompNo, AppId = Config.App.Id };
            await db.InsertAsync(new SysCompany { Code = info.CompNo, Name = info.CompName });
            await db.InsertAsync(admin);
            db.User = SignIn.ToUserInfo(admin);
            foreach (var onInstall in onInstalls)
                await onInstall(db, info, sys);
            return true;
        }
    }
}

namespace Known.Components
{
    /// <summary>
    /// 路由组件：应用和已注册模块的页面，使用主布局。
    /// </summary>
    public class KRoutes : ComponentBase
    {
        /// <summary>
        /// 页面的默认布局。
        /// </summary>
        public static Type DefaultLayout { get; set; } = typeof(Layouts.MainLayout);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.Router>(0);
            builder.AddAttribute(1, "AppAssembly", Config.Assemblies[0]);
            builder.AddAttribute(2, "AdditionalAssemblies", Config.Assemblies.Skip(1).Append(typeof(KRoutes).Assembly).Distinct().ToList());
            builder.AddAttribute(3, "Found", (RenderFragment<RouteData>)(route => b =>
            {
                b.OpenComponent<RouteView>(0);
                b.AddAttribute(1, "RouteData", route);
                b.AddAttribute(2, "DefaultLayout", DefaultLayout);
                b.CloseComponent();
            }));
            builder.AddAttribute(4, "NotFound", (RenderFragment)(b =>
            {
                b.OpenComponent<LayoutView>(0);
                b.AddAttribute(1, "Layout", DefaultLayout);
                b.AddAttribute(2, "ChildContent", (RenderFragment)(c => c.AddContent(0, "页面不存在")));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// 首页：只显示布局和菜单，内容区为空。
    /// </summary>
    [Route("/")]
    public class KHome : ComponentBase { }

    /// <summary>
    /// 根组件：页面框架、样式表和脚本，路由以交互式服务端模式渲染。
    /// </summary>
    public class KApp<TRoutes> : ComponentBase where TRoutes : IComponent
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<!DOCTYPE html>");
            builder.OpenElement(1, "html");
            builder.AddAttribute(2, "lang", "zh-CN");
            builder.OpenElement(3, "head");
            builder.AddMarkupContent(4, "<meta charset=\"utf-8\" /><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" /><base href=\"/\" />");
            builder.AddMarkupContent(5, $"<title>{System.Net.WebUtility.HtmlEncode(Config.App.Name)}</title>");
            builder.AddMarkupContent(6, "<link rel=\"stylesheet\" href=\"_content/AntDesign/css/ant-design-blazor.css\" /><link rel=\"stylesheet\" href=\"_content/Known/known.css\" />");
            builder.OpenComponent<KResources>(7);
            builder.CloseComponent();
            builder.OpenComponent<HeadOutlet>(8);
            builder.AddComponentRenderMode(RenderMode.InteractiveServer);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(9, "body");
            builder.OpenComponent<TRoutes>(10);
            builder.AddComponentRenderMode(RenderMode.InteractiveServer);
            builder.CloseComponent();
            builder.AddMarkupContent(11, "<script src=\"_content/AntDesign/js/ant-design-blazor.js\"></script><script src=\"_content/Known/known.js\"></script><script src=\"_framework/blazor.web.js\"></script>");
            builder.OpenComponent<KResources>(12);
            builder.AddAttribute(13, nameof(KResources.IsScript), true);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
