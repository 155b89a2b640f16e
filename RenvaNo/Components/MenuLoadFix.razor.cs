/*
 * Renders one of three layout containers chosen by Config.App.Layout and passes BodyContent to it
 * as ChildContent. After the first render it awaits RenvaNoApp.MenuLoadTask and renders again so
 * the layout picks up the loaded menu.
 */
using System.Threading.Tasks;
using Known;
using Known.Layouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RenvaNo.Components;

/// <summary>
/// 菜单加载修复组件，按配置渲染布局容器，首次渲染后等待 AI 菜单注入完成再重新渲染。
/// </summary>
public class MenuLoadFix : ComponentBase
{
    /// <summary>
    /// 布局容器的主体渲染片段。
    /// </summary>
    [Parameter] public RenderFragment BodyContent { get; set; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // 首次渲染完成后等待 AI 菜单加载，然后触发重渲染以显示动态菜单
        if (firstRender)
        {
            // If the task has already completed, this returns at once, and a fault in it
            // propagates out of this method.
            await RenvaNoApp.MenuLoadTask;
            // InvokeAsync runs StateHasChanged through the renderer's dispatcher, because the
            // await above may resume on another thread.
            await InvokeAsync(StateHasChanged);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // 根据布局配置渲染对应的布局容器（初始渲染使用默认菜单，菜单注入后二次渲染刷新）
        switch (Config.App.Layout)
        {
            case LayoutType.Side:
                // Each branch keeps its own fixed sequence numbers so the renderer can diff each
                // layout consistently.
                builder.OpenComponent<SideLayout>(2);
                builder.AddComponentParameter(3, "ChildContent", BodyContent);
                builder.CloseComponent();
                break;

            case LayoutType.Semi:
                builder.OpenComponent<SemiLayout>(0);
                builder.AddComponentParameter(1, "ChildContent", BodyContent);
                builder.CloseComponent();
                break;

            // Any layout value other than Side or Semi falls back to MainLayout.
            default:
                builder.OpenComponent<MainLayout>(4);
                builder.AddComponentParameter(5, "ChildContent", BodyContent);
                builder.CloseComponent();
                break;
        }
    }
}
