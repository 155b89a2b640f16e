// Stand-in for the Known framework: the style and script registries, the dialog host and the
// main layout with the menu tree built from Config.Modules and the pages' [Menu] attributes.
using AntDesign;
using Known.Blazor;

namespace Known
{
    /// <summary>
    /// 样式表注册。
    /// </summary>
    public static class KStyleSheet
    {
        public static List<string> Items { get; } = [];

        public static void AddStyle(string url)
        {
            if (!Items.Contains(url))
                Items.Add(url);
        }
    }

    /// <summary>
    /// 脚本注册。
    /// </summary>
    public static class KScript
    {
        public static List<string> Items { get; } = [];

        public static void AddScript(string url, string type = null)
        {
            if (!Items.Contains(url))
                Items.Add(url);
        }
    }
}

namespace Known.Components
{
    /// <summary>
    /// 输出已注册的样式表和脚本。
    /// </summary>
    public class KResources : ComponentBase
    {
        [Parameter] public bool IsScript { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            foreach (var url in IsScript ? KScript.Items : KStyleSheet.Items)
            {
                builder.OpenElement(0, IsScript ? "script" : "link");
                builder.SetKey(url);
                if (IsScript)
                {
                    builder.AddAttribute(1, "src", url);
                }
                else
                {
                    builder.AddAttribute(2, "rel", "stylesheet");
                    builder.AddAttribute(3, "href", url);
                }
                builder.CloseElement();
            }
        }
    }

    /// <summary>
    /// 对话框宿主，显示 UIService 打开的对话框。
    /// </summary>
    public class KDialogHost : ComponentBase, IDisposable
    {
        [Inject] public UIService UI { get; set; }

        protected override void OnInitialized() => UI.Changed += OnChanged;
        public void Dispose() => UI.Changed -= OnChanged;
        private void OnChanged() => InvokeAsync(StateHasChanged);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            foreach (var dialog in UI.Dialogs.ToList())
            {
                builder.OpenComponent<Modal>(0);
                builder.SetKey(dialog);
                builder.AddAttribute(1, "Title", dialog.Title);
                builder.AddAttribute(2, "Visible", true);
                builder.AddAttribute(3, "Width", (OneOf.OneOf<string, double>)(dialog.Width ?? 700));
                builder.AddAttribute(4, "MaskClosable", false);
                builder.AddAttribute(6, "DestroyOnClose", true);
                builder.AddAttribute(7, "OnCancel", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => dialog.CloseAsync()));
                if (dialog.OnOk != null)
                {
                    builder.AddAttribute(8, "OkText", (OneOf.OneOf<string, RenderFragment>?)"确定");
                    builder.AddAttribute(9, "CancelText", (OneOf.OneOf<string, RenderFragment>?)"取消");
                    builder.AddAttribute(10, "OnOk", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => dialog.OnOk()));
                }
                if (dialog.Footer != null)
                    builder.AddAttribute(11, "Footer", (OneOf.OneOf<string, RenderFragment>?)dialog.Footer);
                else if (dialog.OnOk == null)
                    builder.AddAttribute(12, "Footer", (OneOf.OneOf<string, RenderFragment>?)null);
                builder.AddAttribute(13, "ChildContent", dialog.Content);
                builder.CloseComponent();
            }
        }
    }
}

namespace Known.Layouts
{
    using Known.Components;

    /// <summary>
    /// 主布局：顶部菜单、左侧菜单树和页面内容。
    /// </summary>
    public class MainLayout : ComponentBase
    {
        private List<MenuInfo> menus = [];
        private MenuInfo top;

        [Inject] public NavigationManager Navigation { get; set; }
        [Inject] public Context Context { get; set; }

        /// <summary>
        /// 页面内容。
        /// </summary>
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override async Task OnInitializedAsync()
        {
            var info = new AdminInfo { User = Context.CurrentUser, UserMenus = Config.GetMenus() };
            if (CoreConfig.OnAdmin != null)
                await CoreConfig.OnAdmin(new Data.Database(Context.CurrentUser), info);
            menus = info.UserMenus;
            foreach (var item in menus)
                item.Children.RemoveAll(c => !menus.Contains(c));
            var path = "/" + Navigation.ToBaseRelativePath(Navigation.Uri).Split('?')[0];
            var current = menus.FirstOrDefault(m => m.Url == path);
            while (current?.Parent != null && current.ParentId != "0")
                current = current.Parent;
            top = current?.ParentId == "0" ? current : GetTops().FirstOrDefault();
        }

        private IEnumerable<MenuInfo> GetTops() => menus.Where(m => m.ParentId == "0" && m.Visible).OrderBy(m => m.Sort);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Layout>(0);
            builder.AddAttribute(1, "Class", "kui-layout");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<Header>(0);
                b.AddAttribute(1, "Class", "kui-header");
                b.AddAttribute(2, "ChildContent", (RenderFragment)BuildTopMenu);
                b.CloseComponent();
                b.OpenComponent<Layout>(3);
                b.AddAttribute(4, "ChildContent", (RenderFragment)(b2 =>
                {
                    b2.OpenComponent<Sider>(0);
                    b2.AddAttribute(1, "Width", 220);
                    b2.AddAttribute(2, "Theme", SiderTheme.Light);
                    b2.AddAttribute(3, "ChildContent", (RenderFragment)BuildSideMenu);
                    b2.CloseComponent();
                    b2.OpenComponent<Content>(4);
                    b2.AddAttribute(5, "Class", "kui-content");
                    b2.AddAttribute(6, "ChildContent", ChildContent);
                    b2.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.OpenComponent<KDialogHost>(3);
            builder.CloseComponent();
            builder.OpenComponent<AntContainer>(4);
            builder.CloseComponent();
        }

        private void BuildTopMenu(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "kui-logo");
            builder.AddContent(2, Config.App.Name);
            builder.CloseElement();
            builder.OpenComponent<Menu>(3);
            builder.AddAttribute(4, "Mode", MenuMode.Horizontal);
            builder.AddAttribute(5, "Theme", MenuTheme.Dark);
            builder.AddAttribute(6, "SelectedKeys", new[] { top?.Id });
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(b =>
            {
                foreach (var item in GetTops())
                {
                    b.OpenComponent<MenuItem>(0);
                    b.SetKey(item);
                    b.AddAttribute(1, "Key", item.Id);
                    b.AddAttribute(2, "Icon", item.Icon);
                    b.AddAttribute(3, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => top = item));
                    b.AddAttribute(4, "ChildContent", (RenderFragment)(c => c.AddContent(0, item.Name)));
                    b.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        private void BuildSideMenu(RenderTreeBuilder builder)
        {
            if (top == null)
                return;
            builder.OpenComponent<Menu>(0);
            builder.SetKey(top);
            builder.AddAttribute(1, "Mode", MenuMode.Inline);
            builder.AddAttribute(2, "DefaultOpenKeys", (IEnumerable<string>)top.Children.Select(c => c.Id).ToList());
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => BuildMenuItems(b, top.Children)));
            builder.CloseComponent();
        }

        private void BuildMenuItems(RenderTreeBuilder builder, List<MenuInfo> items)
        {
            foreach (var item in items.Where(m => m.Visible))
            {
                if (item.Children.Count > 0 || string.IsNullOrEmpty(item.Url))
                {
                    builder.OpenComponent<SubMenu>(0);
                    builder.SetKey(item);
                    builder.AddAttribute(1, "Key", item.Id);
                    builder.AddAttribute(2, "Title", item.Name);
                    builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => BuildMenuItems(b, item.Children)));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MenuItem>(4);
                    builder.SetKey(item);
                    builder.AddAttribute(5, "Key", item.Id);
                    builder.AddAttribute(6, "Icon", item.Icon);
                    builder.AddAttribute(7, "RouterLink", item.Url.TrimStart('/'));
                    builder.AddAttribute(8, "ChildContent", (RenderFragment)(c => c.AddContent(0, item.Name)));
                    builder.CloseComponent();
                }
            }
        }
    }
}

namespace Known.Layouts
{
    /// <summary>
    /// 侧边菜单布局，替身与主布局相同。
    /// </summary>
    public class SideLayout : MainLayout { }

    /// <summary>
    /// 混合菜单布局，替身与主布局相同。
    /// </summary>
    public class SemiLayout : MainLayout { }
}
