/*
 * Renders an approval timeline followed by the FlowLogGrid for BizId. The steps come only from the
 * Steps parameter, which is copied into ProcessSteps during init. Each step's Status chooses its
 * CSS class and icon.
 */
using RenvaNo.Models;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RenvaNo.WorkFlows;

public partial class FlowProcessPanel : BaseComponent
{
    [Parameter] public string? BizId { get; set; }

    /// <summary>
    /// 可选：直接传入步骤列表（用于编辑表单中，数据尚未持久化时）
    /// </summary>
    [Parameter] public List<FlowProcessStep>? Steps { get; set; }

    private List<FlowProcessStep>? ProcessSteps;

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();
        // ProcessSteps is assigned only here, so a later change to Steps reaches the render only
        // if init runs again.
        ProcessSteps = Steps;
    }

    protected override void BuildRender(RenderTreeBuilder builder)
    {
        // A null or empty list skips the timeline, but the log grid below is still rendered.
        if (ProcessSteps != null && ProcessSteps.Count > 0)
        {
            builder.Div("kui-flow-process", () =>
            {
                foreach (var step in ProcessSteps)
                {
                    // Status must match one of these lowercase literals exactly. Any other value,
                    // including null or "Completed", falls to the pending class and the clock
                    // icon.
                    var stepClass = step.Status switch
                    {
                        "completed" => "kui-flow-step-completed",
                        "current" => "kui-flow-step-current",
                        "failed" => "kui-flow-step-failed",
                        _ => "kui-flow-step-pending",
                    };
                    var icon = step.Status switch
                    {
                        "completed" => "check-circle",
                        "current" => "loading",
                        "failed" => "close-circle",
                        _ => "clock-circle",
                    };
                    builder.Div($"kui-flow-step-item {stepClass}", () =>
                    {
                        builder.Icon(icon);
                        builder.Div("kui-flow-step-body", () =>
                        {
                            builder.Span("kui-flow-step-name", step.StepName);
                            if (!string.IsNullOrWhiteSpace(step.ApproverName))
                                builder.Span("kui-flow-step-user", step.ApproverName);
                            // Shows times to the minute, for example 2024-03-05 14:30.
                            if (step.ExecuteTime.HasValue)
                                builder.Span("kui-flow-step-time", step.ExecuteTime.Value.ToString("yyyy-MM-dd HH:mm"));
                            if (!string.IsNullOrWhiteSpace(step.Result))
                                builder.Tag(step.Result);
                        });
                    });
                }
            });
        }

        // BizId is passed through even when null, and the grid is built whether or not there are
        // steps.
        builder.Component<FlowLogGrid>()
               .Set(c => c.BizId, BizId)
               .Build();
    }
}
