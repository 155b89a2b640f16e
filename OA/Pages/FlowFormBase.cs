using AntDesign;
using Known;
using Known.Blazor;
using Known.Extensions;
using Known.WorkFlows;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OA.Models;
using OA.Services;
using OA.WorkFlows;

namespace OA.Pages;

/// <summary>
/// 带流程显示的表单基类。
/// </summary>
public class FlowFormBase<T> : BaseForm<T> where T : FlowEntity, new()
{
    private IApprovalService ApprovalService = null!;

    /// <summary>
    /// Created in OnInitFormAsync; BuildForm clears and refills its items on every render, so tabs
    /// never pile up.
    /// </summary>
    protected TabModel Tab { get; private set; } = null!;
    /// <summary>
    /// Null means not loaded yet, and OnAfterRenderAsync retries the load once for each record id.
    /// An empty list means nothing to show, and the panel shows the empty message.
    /// </summary>
    protected List<FlowProcessStep>? FlowSteps;
    private string? _stepsLookedUpId;
    /// <summary>
    /// Set only when an existing flow is found. It is the flow's Id, not the entity's Id.
    /// </summary>
    protected string? FlowId;

    /// <summary>
    /// 获取表单编号（由子类实现）。
    /// </summary>
    protected virtual string? GetFormNo() => null;

    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        ApprovalService = await CreateServiceAsync<IApprovalService>();
        Tab = new TabModel(this);
        await RefreshFlowStepsAsync();
    }

    private async Task RefreshFlowStepsAsync()
    {
        // New forms have no flow yet, so the steps come from the flow definition, looked up by the
        // entity type's full name.
        if (Model.IsNew)
        {
            // 新建表单 - 显示预定义步骤
            FlowSteps = await ApprovalService.GetFlowDefStepsByEntityAsync(typeof(T).FullName);
        }
        else
        {
            var bizId = Model.Data?.Id;
            // A saved record without an Id, with a blank Id or without a flow leaves FlowSteps null.
            // OnAfterRenderAsync retries only when the Id is not null and has not been looked up.
            if (!string.IsNullOrWhiteSpace(bizId))
            {
                var flow = await ApprovalService.GetFlowByBizIdAsync(bizId);
                if (flow != null)
                {
                    FlowId = flow.Id;
                    FlowSteps = await ApprovalService.GetFlowProcessAsync(FlowId);
                }
            }
        }
    }

    protected override void BuildForm(RenderTreeBuilder builder)
    {
        if (Model == null) return;
        builder.Div("kui-flow-form", () =>
        {
            if (Model.Data != null)
            {
                // Unknown status values show as the raw text, in the default color.
                var (statusText, statusColor) = GetStatusInfo(Model.Data.BizStatus);
                builder.Tag(statusText, statusColor);

                var formNo = GetFormNo();
                if (!string.IsNullOrWhiteSpace(formNo))
                    builder.Span($" 编号：{formNo}");

                // Read by reflection because ApplyName is not on the T constraint. If T has no
                // such property, or it is not a string, the name is skipped.
                var applyName = typeof(T).GetProperty("ApplyName")?.GetValue(Model.Data) as string;
                if (!string.IsNullOrWhiteSpace(applyName))
                    builder.Span($" 申请人：{applyName}");

                if (Model.Data.ApplyTime.HasValue)
                    builder.Span($" | {Model.Data.ApplyTime:yyyy-MM-dd HH:mm}");
            }

            // BuildForm runs on every render; without clearing, each render would add another pair
            // of tabs.
            Tab.Items.Clear();

            // 表单信息 tab
            Tab.AddTab("表单信息", b =>
            {
                b.Form(Model);
            });

            // 流程记录 tab
            Tab.AddTab("流程记录", b =>
            {
                BuildFlowPanel(b);
            });

            builder.Tabs(Tab);
        });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // 如果表单加载完成且流程步骤未加载，按每个记录Id尝试加载一次
        if (FlowSteps == null && Model.Data?.Id != null && Model.Data.Id != _stepsLookedUpId)
        {
            _stepsLookedUpId = Model.Data.Id;
            await RefreshFlowStepsAsync();
            await StateChangedAsync();
        }
    }

    protected void BuildFlowPanel(RenderTreeBuilder builder)
    {
        if (FlowSteps == null || FlowSteps.Count == 0)
        {
            builder.Div("kui-flow-panel-empty", () =>
            {
                builder.Span("新建表单，暂无流程信息");
            });
            return;
        }

        // The current step line shows only for a form with a flow record and a non-blank CurrStep.
        // Definition steps on a new form skip it.
        if (!string.IsNullOrWhiteSpace(FlowId) && !string.IsNullOrWhiteSpace(Model.Data?.CurrStep))
        {
            builder.Div("kui-flow-status", () =>
            {
                builder.Div("kui-flow-step", () =>
                {
                    builder.Span("当前步骤：" + Model.Data.CurrStep);
                });
            });
        }

        // For new forms FlowId is null, and the panel gets only the definition steps.
        builder.Component<FlowProcessPanel>()
            .Set(c => c.BizId, FlowId)
            .Set(c => c.Steps, FlowSteps)
            .Build();
    }

    private static (string text, string color) GetStatusInfo(string status)
    {
        return status switch
        {
            "Draft" => ("草稿", "default"),
            "Verifing" => ("审批中", "processing"),
            "Pass" => ("已通过", "success"),
            "Fail" => ("已退回", "error"),
            "Revoked" => ("已撤回", "warning"),
            _ => (status, "default")
        };
    }
}
