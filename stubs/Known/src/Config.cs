// Stand-in for the Known framework: the application configuration, module registry and the menu
// items that the modules register. Written from the callers in this repository.
using System.Reflection;

namespace Known;

/// <summary>
/// 应用程序信息。
/// </summary>
public class AppInfo
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool IsTopMenu { get; set; }
    public string UploadPath { get; set; }
    public LayoutType Layout { get; set; }
}

/// <summary>
/// 布局类型。
/// </summary>
public enum LayoutType { Default, Side, Semi }

/// <summary>
/// 当前用户的管理信息，含可访问的菜单。
/// </summary>
public class AdminInfo
{
    public UserInfo User { get; set; }
    public List<MenuInfo> UserMenus { get; set; } = [];
}

/// <summary>
/// 核心配置。
/// </summary>
public static class CoreConfig
{
    /// <summary>
    /// 构建当前用户的管理信息（菜单）时调用的钩子。
    /// </summary>
    public static Func<Data.Database, AdminInfo, Task> OnAdmin { get; set; }
}

/// <summary>
/// 菜单信息。
/// </summary>
public class MenuInfo
{
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string Icon { get; set; }
    public string Url { get; set; }
    public int Sort { get; set; }
    public bool Visible { get; set; } = true;
    public object Data { get; set; }
    public MenuInfo Parent { get; set; }
    public List<MenuInfo> Children { get; set; } = [];

    /// <summary>
    /// 取得菜单附带的数据。
    /// </summary>
    public T DataAs<T>() => Data is T t ? t : default;
}

/// <summary>
/// 模块菜单集合。
/// </summary>
public class ModuleList : List<MenuInfo>
{
    /// <summary>
    /// 添加菜单项。
    /// </summary>
    public void AddItem(string parentId, string code, string name, string icon, int sort)
    {
        RemoveAll(m => m.Code == code);
        Add(new MenuInfo { Id = code, ParentId = parentId, Code = code, Name = name, Icon = icon, Sort = sort });
    }
}

/// <summary>
/// 框架全局配置。
/// </summary>
public static partial class Config
{
    public static AppInfo App { get; set; } = new();
    public static ModuleList Modules { get; } = [];
    public static List<Assembly> Assemblies { get; } = [];

    /// <summary>
    /// 注册模块程序集：路由页面、服务、WebApi和实体表。
    /// </summary>
    public static void AddModule(Assembly assembly, bool isAdditional = true)
    {
        // In this stub, AddModule only adds the assembly to Assemblies, once per assembly, and it
        // ignores isAdditional. In Known, AddModule also registers the module's routed pages,
        // services, Web API and entity tables.
        if (!Assemblies.Contains(assembly))
            Assemblies.Add(assembly);
    }

    /// <summary>
    /// 取得上传文件的物理路径。
    /// </summary>
    public static string GetUploadPath(string path = null)
    {
        var root = App.UploadPath ?? Path.Combine(AppContext.BaseDirectory, "UploadFiles");
        return string.IsNullOrEmpty(path) ? root : Path.Combine(root, path);
    }

    /// <summary>
    /// 取得上传文件的访问地址。
    /// </summary>
    public static string GetFileUrl(string path) => string.IsNullOrEmpty(path) ? "" : "/Files/" + path.Replace('\\', '/');

    /// <summary>
    /// 取得所有已注册程序集的类型，含框架本身。
    /// </summary>
    internal static IEnumerable<Type> GetTypes() =>
        Assemblies.Append(typeof(Config).Assembly).Distinct().SelectMany(a => a.GetTypes());

    /// <summary>
    /// 取得所有菜单：模块菜单项加上页面的Menu特性。
    /// </summary>
    public static List<MenuInfo> GetMenus()
    {
        var menus = Modules.Select(m => new MenuInfo { Id = m.Id, ParentId = m.ParentId, Code = m.Code, Name = m.Name, Icon = m.Icon, Sort = m.Sort, Url = m.Url }).ToList();
        foreach (var type in GetTypes())
        {
            var menu = type.GetCustomAttribute<MenuAttribute>();
            var route = type.GetCustomAttributes<RouteAttribute>().FirstOrDefault();
            if (menu == null || route == null)
                continue;
            menus.Add(new MenuInfo { Id = type.Name, ParentId = menu.Parent, Code = type.Name, Name = menu.Name, Icon = menu.Icon, Sort = menu.Sort, Url = route.Template });
        }
        foreach (var item in menus)
        {
            item.Parent = menus.FirstOrDefault(m => m.Id == item.ParentId);
            item.Parent?.Children.Add(item);
        }
        foreach (var item in menus)
            item.Children.Sort((a, b) => a.Sort.CompareTo(b.Sort));
        return menus;
    }
}
