// Stand-in for the Known framework: the component and page base classes that the modules derive
// from. Written from the callers in this repository.
using Microsoft.Extensions.DependencyInjection;

namespace Known.Blazor
{
    /// <summary>
    /// 组件基类。
    /// </summary>
    public class BaseComponent : ComponentBase
    {
        [Inject] public IServiceProvider ServiceProvider { get; set; }
        [Inject] public NavigationManager Navigation { get; set; }
        [Inject] public UIService UI { get; set; }
        [Inject] public JSService JS { get; set; }
        [Inject] public Context Context { get; set; }

        /// <summary>
        /// 组件ID。
        /// </summary>
        [Parameter] public string Id { get; set; }

        /// <summary>
        /// 当前用户。
        /// </summary>
        public UserInfo CurrentUser => Context?.CurrentUser;

        /// <summary>
        /// 组件是否已完成初始化。
        /// </summary>
        protected bool IsInitialized { get; private set; }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                await OnInitAsync();
                IsInitialized = true;
            }
            catch (Exception ex)
            {
                UI?.Error(ex.Message);
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// 初始化组件。
        /// </summary>
        protected virtual Task OnInitAsync() => Task.CompletedTask;

        protected override void BuildRenderTree(RenderTreeBuilder builder) => BuildRender(builder);

        /// <summary>
        /// 生成组件内容。
        /// </summary>
        protected virtual void BuildRender(RenderTreeBuilder builder) { }

        /// <summary>
        /// 创建服务实例。
        /// </summary>
        public Task<T> CreateServiceAsync<T>() where T : IService =>
            Task.FromResult((T)(ServiceProvider.GetService(typeof(T)) ?? ActivatorUtilities.CreateInstance(ServiceProvider, typeof(T))));

        /// <summary>
        /// 通知组件状态改变，刷新界面。
        /// </summary>
        public void StateChanged() => InvokeAsync(StateHasChanged);

        /// <summary>
        /// 通知组件状态改变，刷新界面。
        /// </summary>
        public Task StateChangedAsync() => InvokeAsync(StateHasChanged);

        /// <summary>
        /// 创建本组件的事件回调。
        /// </summary>
        public EventCallback<T> Callback<T>(Func<T, Task> callback) => EventCallback.Factory.Create(this, callback);

        /// <summary>
        /// 创建本组件的事件回调。
        /// </summary>
        public EventCallback<T> Callback<T>(Action<T> callback) => EventCallback.Factory.Create(this, callback);
    }

    /// <summary>
    /// 页面基类。
    /// </summary>
    public class BasePage : BaseComponent
    {
        protected override Task OnInitAsync() => OnInitPageAsync();

        /// <summary>
        /// 初始化页面。
        /// </summary>
        protected virtual Task OnInitPageAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// 表格页面基类，显示 Table 的查询、工具条、表格和分页。
    /// </summary>
    public class BaseTablePage<TItem> : BasePage where TItem : class, new()
    {
        /// <summary>
        /// 表格配置模型。
        /// </summary>
        public TableModel<TItem> Table { get; set; }

        protected override Task OnInitPageAsync()
        {
            Table ??= new TableModel<TItem>(this);
            return Task.CompletedTask;
        }

        protected override void BuildRender(RenderTreeBuilder builder)
        {
            if (Table != null && IsInitialized)
                Extensions.RenderExtension.Table(builder, Table);
        }
    }
}

namespace Known.Pages
{
    using AntDesign;
    using Known.Blazor;

    /// <summary>
    /// 标签页配置。
    /// </summary>
    public class TabModel
    {
        internal List<(string Title, RenderFragment Content)> Items { get; } = [];

        /// <summary>
        /// 标签右侧的内容。
        /// </summary>
        public RenderFragment Right { get; set; }

        /// <summary>
        /// 添加标签页。
        /// </summary>
        public void AddTab(string title, RenderFragment content) => Items.Add((title, content));
    }

    /// <summary>
    /// 标签页页面基类。
    /// </summary>
    public class BaseTabPage : BasePage
    {
        /// <summary>
        /// 标签页配置。
        /// </summary>
        public TabModel Tab { get; } = new();

        protected override void BuildRender(RenderTreeBuilder builder)
        {
            if (!IsInitialized)
                return;
            builder.OpenComponent<Tabs>(0);
            builder.AddAttribute(1, "TabBarExtraContent", Tab.Right);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(b =>
            {
                foreach (var (title, content) in Tab.Items)
                {
                    b.OpenComponent<TabPane>(0);
                    b.SetKey(title);
                    b.AddAttribute(1, "Key", title);
                    b.AddAttribute(2, "Tab", title);
                    b.AddAttribute(3, "ChildContent", content);
                    b.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }
}
