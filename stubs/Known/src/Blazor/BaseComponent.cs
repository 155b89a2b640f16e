// Stand-in for the Known framework: the component and page base classes that the modules derive
// from. Written from the callers in this repository.
using Microsoft.Extensions.DependencyInjection;

namespace Known.Blazor;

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

    /// <summary>
    /// 创建服务实例。
    /// </summary>
    public Task<T> CreateServiceAsync<T>() where T : IService => Task.FromResult(ServiceProvider.GetRequiredService<T>());

    /// <summary>
    /// 通知组件状态改变，刷新界面。
    /// </summary>
    public void StateChanged() => InvokeAsync(StateHasChanged);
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

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Table == null || !IsInitialized)
            return;
        builder.OpenComponent<Components.KTable<TItem>>(0);
        builder.AddAttribute(1, nameof(Components.KTable<TItem>.Model), Table);
        builder.CloseComponent();
    }
}
