/*
 * Puts a form for any FlowEntity type into a two-pane layout: the entity's fields with save and
 * cancel buttons, and beside them its approval flow panel. Steps are loaded during form
 * initialisation, from the flow definition registered under the entity type's full name when the
 * record is new, otherwise from the flow found by the record's id, which also sets _flowId. The
 * status tag appears only once _flowId is set, and a render-time retry loads steps for an id that
 * shows up later.
 */
using RenvaNo.Entities;
using RenvaNo.Models;
using RenvaNo.Services;
using RenvaNo.WorkFlows;
using Known.Blazor;
using Known.Extensions;
using Known.WorkFlows;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace RenvaNo.Pages.OA;

public class FlowFormBase<T> : BaseForm<T> where T : FlowEntity, new()
{
    private IApprovalService ApprovalService = null!;
    /// <summary>
    /// Null means not loaded or no flow found; the panel treats an empty list the same as null.
    /// </summary>
    private List<FlowProcessStep>? FlowSteps;
    /// <summary>
    /// Set only when a flow exists for a saved record, so new forms pass a null BizId to
    /// FlowProcessPanel.
    /// </summary>
    private string? _flowId;
    /// <summary>
    /// The initial lookup does not set this, so a saved record with no flow at init gets one more
    /// lookup on first render.
    /// </summary>
    private string? _stepsLookedUpId;

    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        ApprovalService = await CreateServiceAsync<IApprovalService>();
        await RefreshFlowStepsAsync();
    }

    private async Task RefreshFlowStepsAsync()
    {
        if (Model.IsNew)
        {
            FlowSteps = await ApprovalService.GetFlowDefStepsByEntityAsync(typeof(T).FullName!);
            return;
        }

        string? entityId = Model.Data?.Id;
        if (!string.IsNullOrWhiteSpace(entityId))
        {
            // When no flow is found, both FlowSteps and _flowId stay null.
            var flow = await ApprovalService.GetFlowByBizIdAsync(entityId);
            if (flow != null)
            {
                _flowId = flow.Id;
                FlowSteps = await ApprovalService.GetFlowProcessAsync(_flowId);
            }
        }
    }

    protected override void BuildForm(RenderTreeBuilder builder)
    {
        if (Model == null)
            return;

        builder.Div("kui-flow-form", () =>
        {
            builder.Div("kui-flow-form-main", () =>
            {
                builder.Form(Model);
                // A custom footer replaces the default buttons; the default buttons appear only
                // when actions are shown and the form is not in view mode.
                if (Model.Footer != null)
                    builder.Fragment(Model.Footer);
                else if (ShowAction && !Model.IsView)
                    builder.FormAction(() =>
                    {
                        // SaveAsync gets SaveClose, so closing after save follows that setting.
                        builder.Button("确定", this.Callback<MouseEventArgs>(e => Model.SaveAsync(SaveClose)), "primary");
                        builder.Button("取消", this.Callback<MouseEventArgs>(e => Model.CloseAsync()), "default");
                    });
            });
            builder.Div("kui-flow-form-log", () =>
            {
                BuildFlowPanel(builder);
            });
        });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // Retries the lookup once per record id while steps are still missing, e.g. once the
        // record has been saved and gained an id; a record that never gets a flow is not looked
        // up again.
        if (FlowSteps == null)
        {
            var entityId = Model.Data?.Id;
            if (entityId != null && entityId != _stepsLookedUpId)
            {
                _stepsLookedUpId = entityId;
                await RefreshFlowStepsAsync();
                await StateChangedAsync();
            }
        }
    }

    private void BuildFlowPanel(RenderTreeBuilder builder)
    {
        // Also covers a new record whose entity type has no flow definition steps.
        if (FlowSteps == null || FlowSteps.Count == 0)
        {
            builder.Div("kui-flow-panel-empty", () =>
            {
                builder.Span("新建表单，暂无流程信息");
            });
            return;
        }

        // Definition steps for a new record have no flow id, so they are listed without a status
        // block.
        if (!string.IsNullOrWhiteSpace(_flowId))
        {
            builder.Div("kui-flow-status", () =>
            {
                string status = Model.Data.BizStatus;
                // Every flow entity type uses the LeaveStatus names and colours.
                string name = LeaveStatus.GetName(status);
                string color = LeaveStatus.GetColor(status);
                builder.Tag(name, color);

                if (!string.IsNullOrWhiteSpace(Model.Data.CurrStep))
                {
                    builder.Div("kui-flow-step", () =>
                    {
                        builder.Span("当前步骤：" + Model.Data.CurrStep);
                    });
                }
            });
        }

        builder.Div("kui-flow-title", () =>
        {
            builder.Span("流程记录");
        });
        builder.Component<FlowProcessPanel>()
               .Set(c => c.BizId, _flowId)
               .Set(c => c.Steps, FlowSteps)
               .Build();
    }
}
