/*
 * Renders a flow's progress bar followed by its approval log. Step data arrives through the Steps
 * parameter and is copied into ProcessSteps during initialisation. BuildRender draws one item per
 * step, choosing its CSS class and icon from its Status, then appends a FlowLogGrid for BizId.
 */
using Known.Blazor;
using Known.Extensions;
using Known.WorkFlows;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace OA.WorkFlows;         // 命名空间一定要加

public partial class FlowProcessPanel : BaseComponent
{
    /// <summary>
    /// Passed unchanged to FlowLogGrid to select which approval log is shown.
    /// </summary>
    [Parameter] public string? BizId { get; set; }

    /// <summary>进度条步骤列表（由数据控制，独立于审批日志）</summary>
    [Parameter] public List<Models.FlowProcessStep>? Steps { get; set; }

    private List<Models.FlowProcessStep>? ProcessSteps;

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();
        // BuildRender reads only ProcessSteps, so the bar reflects the Steps value present at
        // initialisation.
        ProcessSteps = Steps;
    }

    protected override void BuildRender(RenderTreeBuilder builder)
    {
        // A null or empty list skips the bar entirely, while the log grid below still renders.
        if (ProcessSteps != null && ProcessSteps.Count > 0)
        {
            builder.Div("kui-flow-process", () =>
            {
                foreach (var step in ProcessSteps)
                {
                    // Status strings are matched exactly. Null or any unrecognised value falls to
                    // the pending class and a clock icon.
                    var statusClass = step.Status switch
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

                    builder.Div($"kui-flow-step-item {statusClass}", () =>
                    {
                        builder.Icon(icon);
                        builder.Div("kui-flow-step-body", () =>
                        {
                            builder.Span("kui-flow-step-name", step.StepName);
                            // The approver, time and result are each emitted only when present, so
                            // a pending step may show just its name.
                            if (!string.IsNullOrWhiteSpace(step.ApproverName))
                                builder.Span("kui-flow-step-user", step.ApproverName);
                            if (step.ExecuteTime.HasValue)
                                builder.Span("kui-flow-step-time", step.ExecuteTime.Value.ToString("yyyy-MM-dd HH:mm"));
                            if (!string.IsNullOrWhiteSpace(step.Result))
                                builder.Tag(step.Result);
                        });
                    });
                }
            });
        }

        // 流程审批日志
        builder.Component<FlowLogGrid>()
               .Set(c => c.BizId, BizId)
               .Build();
    }
}
