/*
 * Shows a tabbed approval center with three tables: tasks waiting for approval, tasks already
 * handled, and flows the user submitted. A shared toolbar button refreshes them. Each row opens a
 * dialog by one of two routes. The first is a dynamic form, where a form definition and form data
 * are loaded through the approval service and rendered by DynamicFormDialog. The second is a fixed
 * OA entity form, chosen by matching the flow's business URL against a set of known routes; any
 * other URL is opened by navigation. Approve and reject actions go through the approval service
 * and then refresh the pending table, while saving, submitting and deleting drafts refresh the "my
 * applications" table.
 */
using Known;
using Known.WorkFlows;
using RenvaNo.Entities;
using RenvaNo.Pages.OA;
using RenvaNo.Entities.OA;
using RenvaNo.Services;
using RenvaNo.Services.OA;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace RenvaNo.Pages;

[Route("/approval/task")]
[Menu("SPGL", "审批任务", "audit", 11)]
public partial class ApprovalTaskCenter : BaseTabPage
{
    /// <summary>
    /// Created in OnInitPageAsync, so every handler below relies on page initialisation having
    /// finished before it runs.
    /// </summary>
    private IApprovalService Service = null!;
    private IOAService OAService = null!;
    /// <summary>
    /// Refreshed after actions so a row leaves the list once it is handled; the toolbar handler
    /// null-checks these tables, but the other handlers call RefreshAsync on them directly.
    /// </summary>
    private TableModel<SysFlowTask> pendingTable = null!;
    private TableModel<SysFlowTask> doneTable = null!;
    private TableModel<SysFlow> myTable = null!;

    /// <summary>
    /// The base initialisation runs first, then both services are created before any tab or button
    /// is registered that could use them.
    /// </summary>
    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IApprovalService>();
        OAService = await CreateServiceAsync<IOAService>();

        Tab.Right = b => b.Button("刷新", this.Callback(async (MouseEventArgs e) =>
        {
            // Each table is refreshed only if it exists, so clicking refresh before a tab has been
            // built does not throw.
            if (pendingTable != null) await pendingTable.RefreshAsync();
            if (doneTable != null) await doneTable.RefreshAsync();
            if (myTable != null) await myTable.RefreshAsync();
        }));

        // Tabs are shown in the order they are added here.
        Tab.AddTab("待审批", BuildPendingGrid);
        Tab.AddTab("已审批", BuildDoneGrid);
        Tab.AddTab("我的申请", BuildMyGrid);
    }

    public async Task ViewForm(SysFlowTask row)
    {
        // Only a task whose status is exactly "Pending" opens in approval mode; any other status,
        // or null, gives a null mode, so the dialog is read-only and titled "查看表单".
        var mode = row.Status == "Pending" ? "approve" : null;
        await ViewFormDialog(row.Id, mode);
    }

    public async Task ApprovePass(SysFlowTask row)
    {
        // Passing does not happen here; the approval dialog opens, and the pass is sent only from
        // its "审批通过" button (or the confirm fallback in ViewFormDialog).
        await ViewFormDialog(row.Id, "approve");
    }

    public async Task ApproveReject(SysFlowTask row)
    {
        UI.Confirm("确定要退回吗？（退回后申请人可修改后重新提交）", async () =>
        {
            // The fixed comment is written onto the row object itself before it is sent, so the
            // displayed row carries it until the table refreshes.
            row.Comment = "退回";
            var result = await Service.ApproveRejectAsync(row);
            if (result.IsValid) { UI.Success("退回成功"); await pendingTable.RefreshAsync(); }
            else UI.Error(result.Message);
        });
    }

    /// <summary>
    /// Resolves how to show a submitted flow. It first tries dynamic form data keyed by the flow's
    /// BizId. If that data has a definition, a PageUrl on the definition selects an entity dialog,
    /// and otherwise the dynamic form is used. With no data or no definition, it falls back to the
    /// flow's own BizUrl, and shows an info message if nothing can be found.
    /// </summary>
    public async Task ViewMyForm(SysFlow row)
    {
        // Every lookup below is keyed by BizId, so a blank one ends the method early.
        if (string.IsNullOrWhiteSpace(row.BizId))
        {
            UI.Info("暂无可查看的表单数据");
            return;
        }

        var formData = await Service.GetFormDataAsync(row.BizId);
        if (formData != null)
        {
            var formDef = await Service.GetFormDefAsync(formData.FormDefId);
            if (formDef != null)
            {
                if (!string.IsNullOrWhiteSpace(formDef.PageUrl))
                {
                    // Editability here is decided by the flow's BizStatus ("Draft" or "Fail"), not
                    // by the form data's own status.
                    if (row.BizStatus == "Draft" || row.BizStatus == "Fail")
                        await ShowEntityEditDialogAsync(formDef.PageUrl, row.BizId, row.Id);
                    else
                        await ShowEntityViewDialogAsync(formDef.PageUrl, row.BizId, row.Id);
                    // Returning here skips the dynamic-form branch, even though form data was
                    // found.
                    return;
                }

                // In the dynamic-form branch, editability comes from the form data's Status, with
                // "Rejected" rather than "Fail" as the returned state.
                if (formData.Status == "Draft" || formData.Status == "Rejected")
                {
                    var dialog = new DialogModel
                    {
                        Title = "编辑表单",
                        Width = 800
                    };
                    // Content is assigned after the dialog object exists so the completion
                    // callback can close this same dialog.
                    dialog.Content = b => b.Component<DynamicFormDialog>()
                        .Set(c => c.FormDef, formDef)
                        .Set(c => c.FormData, formData)
                        .Set(c => c.Mode, "edit")
                        .Set(c => c.OnActionCompleted, EventCallback.Factory.Create(this, async () =>
                        {
                            await dialog.CloseAsync();
                            // Only the "my applications" table is refreshed, since an edit or
                            // resubmit changes the user's own flows.
                            await myTable.RefreshAsync();
                        }))
                        .Build();
                    UI.ShowDialog(dialog);
                }
                else
                {
                    var dialog = new DialogModel
                    {
                        Title = "查看表单",
                        Width = 800,
                        Content = b => b.Component<DynamicFormDialog>()
                            .Set(c => c.FormDef, formDef)
                            .Set(c => c.FormData, formData)
                            .Build()
                    };
                    UI.ShowDialog(dialog);
                }
                // Reached whenever a definition was found, so the BizUrl fallbacks below only run
                // when form data or its definition is missing.
                return;
            }
        }

        // Fallback for flows with no dynamic form. A draft or failed flow opens its entity editor;
        // for example, BizStatus "Fail" with BizUrl "/oa/trip" opens BusinessTripForm with save
        // and submit buttons.
        if ((row.BizStatus == "Draft" || row.BizStatus == "Fail") && !string.IsNullOrWhiteSpace(row.BizUrl))
        {
            await ShowEntityEditDialogAsync(row.BizUrl, row.BizId, row.Id);
            return;
        }

        if (!string.IsNullOrWhiteSpace(row.BizUrl))
        {
            await ShowEntityViewDialogAsync(row.BizUrl, row.BizId, row.Id);
            return;
        }

        UI.Info("暂无可查看的表单数据");
    }

    public async Task DeleteDraft(SysFlow row)
    {
        // Only "Draft" flows may be deleted; this is checked before the confirmation is shown.
        if (row.BizStatus != "Draft")
        {
            UI.Error("仅草稿状态的表单可删除");
            return;
        }

        UI.Confirm($"确定删除「{row.BizName}」草稿吗？", async () =>
        {
            var result = await Service.DeleteDraftFlowAsync(row);
            if (result.IsValid)
            {
                UI.Success("删除成功");
                await myTable.RefreshAsync();
            }
            else
            {
                UI.Error(result.Message);
            }
        });
    }

    /// <summary>
    /// Opens a task's form. Both the flow and the form task info are fetched up front, then
    /// resolved in priority order. A form definition on the task comes first, then an entity dialog
    /// via the flow's BizUrl, then dynamic form data keyed by the flow's BizId. If none of these
    /// apply, approval mode still allows a plain confirm-and-pass.
    /// </summary>
    private async Task ViewFormDialog(string? taskId, string? mode)
    {
        var flow = await Service.GetFlowByTaskIdAsync(taskId);
        var task = await Service.GetFormTaskInfoAsync(taskId);
        if (task != null && !string.IsNullOrWhiteSpace(task.FormDefId))
        {
            var formDef = await Service.GetFormDefAsync(task.FormDefId);
            var formData = await Service.GetFormDataAsync(task.FormDataId);
            // The dynamic dialog needs both the definition and the data, so either missing stops
            // here.
            if (formDef == null || formData == null)
            {
                UI.Info("表单数据不存在");
                return;
            }

            var dialog = new DialogModel
            {
                Title = mode == "approve" ? "审批表单" : "查看表单",
                Width = 800
            };
            // The task and flow ids come from the form task record, which lets the dialog act on
            // this exact task.
            dialog.Content = b => b.Component<DynamicFormDialog>()
                .Set(c => c.FormDef, formDef)
                .Set(c => c.FormData, formData)
                .Set(c => c.Mode, mode)
                .Set(c => c.TaskId, task.TaskId)
                .Set(c => c.FlowId, task.FlowId)
                .Set(c => c.OnActionCompleted, EventCallback.Factory.Create(this, async () =>
                {
                    await dialog.CloseAsync();
                    // The pending table is refreshed only in approval mode; a read-only view
                    // changes no task.
                    if (mode == "approve") await pendingTable.RefreshAsync();
                }))
                .Build();
            UI.ShowDialog(dialog);
        }
        else if (flow != null)
        {
            // An entity-backed flow takes precedence over trying to treat its BizId as dynamic
            // form data.
            if (!string.IsNullOrWhiteSpace(flow.BizUrl))
            {
                if (mode == "approve")
                    await ShowEntityApproveDialogAsync(flow.BizUrl, flow.BizId, taskId, flow.Id);
                else
                    await ShowEntityViewDialogAsync(flow.BizUrl, flow.BizId, flow.Id);
                return;
            }

            if (!string.IsNullOrWhiteSpace(flow.BizId))
            {
                var formData = await Service.GetFormDataAsync(flow.BizId);
                if (formData != null && !string.IsNullOrWhiteSpace(formData.FormDefId))
                {
                    var formDef = await Service.GetFormDefAsync(formData.FormDefId);
                    if (formDef != null)
                    {
                        var dialog = new DialogModel
                        {
                            Title = mode == "approve" ? "审批表单" : "查看表单",
                            Width = 800
                        };
                        // Unlike the first branch, the task id here is the caller's taskId,
                        // because no form task record exists in this path.
                        dialog.Content = b => b.Component<DynamicFormDialog>()
                            .Set(c => c.FormDef, formDef)
                            .Set(c => c.FormData, formData)
                            .Set(c => c.Mode, mode)
                            .Set(c => c.TaskId, taskId)
                            .Set(c => c.FlowId, flow.Id)
                            .Set(c => c.OnActionCompleted, EventCallback.Factory.Create(this, async () =>
                            {
                                await dialog.CloseAsync();
                                if (mode == "approve") await pendingTable.RefreshAsync();
                            }))
                            .Build();
                        UI.ShowDialog(dialog);
                        return;
                    }
                }
            }

            // With no viewable form, approval mode still lets the approver pass the task directly,
            // without showing any form content.
            if (mode == "approve")
            {
                UI.Confirm("确定审批通过吗？", async () =>
                {
                    // Only the task id and an empty comment are sent; no FlowId is set, unlike the
                    // dialog buttons in ShowFormDialog.
                    var flowTask = new SysFlowTask { Id = taskId!, Comment = "" };
                    var result = await Service.ApprovePassAsync(flowTask);
                    if (result.IsValid) { UI.Success("审批成功"); await pendingTable.RefreshAsync(); }
                    else UI.Error(result.Message);
                });
            }
            else
            {
                UI.Info("暂无可查看的表单数据");
            }
        }
        else
        {
            UI.Info("任务数据不存在");
        }
    }

    /// <summary>
    /// Maps a known OA route to its entity loader, form component and save and submit methods, then
    /// opens an editable dialog. For example, "/oa/leave" loads the leave request and pairs
    /// LeaveRequestForm with SaveLeaveRequestAsync and SubmitLeaveRequestAsync.
    /// </summary>
    private async Task ShowEntityEditDialogAsync(string bizUrl, string? bizId, string? flowId)
    {
        switch (bizUrl)
        {
            case "/oa/expense":
                var expense = await OAService.GetExpenseAsync(bizId);
                ShowEditFormDialog(expense, typeof(ExpenseForm), OAService.SaveExpenseAsync, OAService.SubmitExpenseAsync, flowId);
                break;
            case "/oa/trip":
                var trip = await OAService.GetTripAsync(bizId);
                ShowEditFormDialog(trip, typeof(BusinessTripForm), OAService.SaveTripAsync, OAService.SubmitTripAsync, flowId);
                break;
            case "/oa/vehicle":
                var vehicle = await OAService.GetVehicleAsync(bizId);
                ShowEditFormDialog(vehicle, typeof(VehicleUsageForm), OAService.SaveVehicleAsync, OAService.SubmitVehicleAsync, flowId);
                break;
            case "/oa/seal":
                var seal = await OAService.GetSealAsync(bizId);
                ShowEditFormDialog(seal, typeof(SealUsageForm), OAService.SaveSealAsync, OAService.SubmitSealAsync, flowId);
                break;
            case "/oa/overtime":
                var overtime = await OAService.GetOvertimeAsync(bizId);
                ShowEditFormDialog(overtime, typeof(OvertimeForm), OAService.SaveOvertimeAsync, OAService.SubmitOvertimeAsync, flowId);
                break;
            case "/oa/contract":
                var contract = await OAService.GetContractAsync(bizId);
                ShowEditFormDialog(contract, typeof(ContractForm), OAService.SaveContractAsync, OAService.SubmitContractAsync, flowId);
                break;
            case "/oa/purchase":
                var purchase = await OAService.GetPurchaseAsync(bizId);
                ShowEditFormDialog(purchase, typeof(PurchaseForm), OAService.SavePurchaseAsync, OAService.SubmitPurchaseAsync, flowId);
                break;
            case "/oa/recruitment":
                var recruitment = await OAService.GetRecruitmentAsync(bizId);
                ShowEditFormDialog(recruitment, typeof(RecruitmentForm), OAService.SaveRecruitmentAsync, OAService.SubmitRecruitmentAsync, flowId);
                break;
            case "/oa/meeting":
                var meeting = await OAService.GetMeetingAsync(bizId);
                ShowEditFormDialog(meeting, typeof(MeetingForm), OAService.SaveMeetingAsync, OAService.SubmitMeetingAsync, flowId);
                break;
            case "/oa/leave":
                var leave = await OAService.GetLeaveRequestAsync(bizId);
                ShowEditFormDialog(leave, typeof(LeaveRequestForm), OAService.SaveLeaveRequestAsync, OAService.SubmitLeaveRequestAsync, flowId);
                break;
            default:
                // Unrecognised routes leave the page by navigation instead of opening a dialog.
                Navigation.NavigateTo(bizUrl);
                break;
        }
    }

    /// <summary>
    /// Uses the same route table as the edit version but opens a read-only dialog; flowId is passed
    /// by name because mode and taskId keep their null defaults.
    /// </summary>
    private async Task ShowEntityViewDialogAsync(string bizUrl, string? bizId, string? flowId = null)
    {
        switch (bizUrl)
        {
            case "/oa/expense":
                ShowFormDialog(await OAService.GetExpenseAsync(bizId), typeof(ExpenseForm), flowId: flowId);
                break;
            case "/oa/trip":
                ShowFormDialog(await OAService.GetTripAsync(bizId), typeof(BusinessTripForm), flowId: flowId);
                break;
            case "/oa/vehicle":
                ShowFormDialog(await OAService.GetVehicleAsync(bizId), typeof(VehicleUsageForm), flowId: flowId);
                break;
            case "/oa/seal":
                ShowFormDialog(await OAService.GetSealAsync(bizId), typeof(SealUsageForm), flowId: flowId);
                break;
            case "/oa/overtime":
                ShowFormDialog(await OAService.GetOvertimeAsync(bizId), typeof(OvertimeForm), flowId: flowId);
                break;
            case "/oa/contract":
                ShowFormDialog(await OAService.GetContractAsync(bizId), typeof(ContractForm), flowId: flowId);
                break;
            case "/oa/purchase":
                ShowFormDialog(await OAService.GetPurchaseAsync(bizId), typeof(PurchaseForm), flowId: flowId);
                break;
            case "/oa/recruitment":
                ShowFormDialog(await OAService.GetRecruitmentAsync(bizId), typeof(RecruitmentForm), flowId: flowId);
                break;
            case "/oa/meeting":
                ShowFormDialog(await OAService.GetMeetingAsync(bizId), typeof(MeetingForm), flowId: flowId);
                break;
            case "/oa/leave":
                ShowFormDialog(await OAService.GetLeaveRequestAsync(bizId), typeof(LeaveRequestForm), flowId: flowId);
                break;
            default:
                Navigation.NavigateTo(bizUrl);
                break;
        }
    }

    /// <summary>
    /// Uses the same route table again, opening the entity in approval mode so the dialog shows
    /// comment, pass and reject controls.
    /// </summary>
    private async Task ShowEntityApproveDialogAsync(string bizUrl, string? bizId, string? taskId, string? flowId)
    {
        switch (bizUrl)
        {
            case "/oa/expense":
                ShowFormDialog(await OAService.GetExpenseAsync(bizId), typeof(ExpenseForm), "approve", taskId, flowId);
                break;
            case "/oa/trip":
                ShowFormDialog(await OAService.GetTripAsync(bizId), typeof(BusinessTripForm), "approve", taskId, flowId);
                break;
            case "/oa/vehicle":
                ShowFormDialog(await OAService.GetVehicleAsync(bizId), typeof(VehicleUsageForm), "approve", taskId, flowId);
                break;
            case "/oa/seal":
                ShowFormDialog(await OAService.GetSealAsync(bizId), typeof(SealUsageForm), "approve", taskId, flowId);
                break;
            case "/oa/overtime":
                ShowFormDialog(await OAService.GetOvertimeAsync(bizId), typeof(OvertimeForm), "approve", taskId, flowId);
                break;
            case "/oa/contract":
                ShowFormDialog(await OAService.GetContractAsync(bizId), typeof(ContractForm), "approve", taskId, flowId);
                break;
            case "/oa/purchase":
                ShowFormDialog(await OAService.GetPurchaseAsync(bizId), typeof(PurchaseForm), "approve", taskId, flowId);
                break;
            case "/oa/recruitment":
                ShowFormDialog(await OAService.GetRecruitmentAsync(bizId), typeof(RecruitmentForm), "approve", taskId, flowId);
                break;
            case "/oa/meeting":
                ShowFormDialog(await OAService.GetMeetingAsync(bizId), typeof(MeetingForm), "approve", taskId, flowId);
                break;
            case "/oa/leave":
                ShowFormDialog(await OAService.GetLeaveRequestAsync(bizId), typeof(LeaveRequestForm), "approve", taskId, flowId);
                break;
            default:
                Navigation.NavigateTo(bizUrl);
                break;
        }
    }

    /// <summary>
    /// Renders formType in a dialog bound to a FormModel that holds the entity. The footer holds
    /// two buttons that call the supplied save or submit delegate with the model's current data.
    /// </summary>
    private void ShowEditFormDialog<T>(T entity, Type formType, Func<T, Task<Result>> onSave, Func<T, Task<Result>> onSubmit, string? flowId = null) where T : class, new()
    {
        var model = new FormModel<T>(this, false)
        {
            Data = entity,
            Type = formType,
            Info = new FormInfo { Width = 800, SmallLabel = true }
        };
        var dialog = new DialogModel
        {
            Title = "编辑表单",
            Width = 820,
            Content = b => b.Component(model.Type, new Dictionary<string, object> { ["Model"] = model })
        };
        // The footer is attached to the form model rather than to the dialog.
        model.Footer = b =>
        {
            b.FormAction(() =>
            {
                b.Button("存草稿", this.Callback(async (MouseEventArgs e) =>
                {
                    var result = await onSave(model.Data);
                    // On failure the dialog stays open with the error, so the user's edits are
                    // kept.
                    if (result.IsValid) { UI.Success("保存成功"); await dialog.CloseAsync(); await myTable.RefreshAsync(); }
                    else UI.Error(result.Message);
                }));
                b.Button("提交审批", this.Callback(async (MouseEventArgs e) =>
                {
                    var result = await onSubmit(model.Data);
                    if (result.IsValid) { UI.Success("提交成功"); await dialog.CloseAsync(); await myTable.RefreshAsync(); }
                    else UI.Error(result.Message);
                }), "primary");
            });
        };
        UI.ShowDialog(dialog);
    }

    /// <summary>
    /// Opens an entity form. It is read-only by default; "approve" mode makes the form non-view and
    /// adds a comment box and pass and reject buttons.
    /// </summary>
    private void ShowFormDialog<T>(T entity, Type formType, string? mode = null, string? taskId = null, string? flowId = null) where T : class, new()
    {
        var model = new FormModel<T>(this, false) { Action = "查看", IsView = true, Data = entity, Type = formType, Info = new FormInfo { Width = 800, SmallLabel = true } };

        if (mode == "approve")
        {
            // IsView is turned off so the approval layout differs from the plain view; the model's
            // Action stays "查看".
            model.IsView = false;
            // This local is captured by the text area's ValueChanged callback and by both buttons,
            // so each click reads whatever comment was typed at that moment.
            var comment = "";
            var dialog = new DialogModel
            {
                Title = "审批表单",
                Width = 820,
                Content = b =>
                {
                    b.Component(model.Type, new Dictionary<string, object> { ["Model"] = model });
                    b.TextArea("审批意见", new InputModel<string> { Value = comment, ValueChanged = EventCallback.Factory.Create<string>(this, v => comment = v), Rows = 3 });
                }
            };
            dialog.Footer = b =>
            {
                b.FormAction(() =>
                {
                    b.Button("审批通过", this.Callback(async (MouseEventArgs e) =>
                    {
                        // Passing accepts an empty comment; only rejection requires one.
                        var task = new SysFlowTask { Id = taskId!, FlowId = flowId, Comment = comment };
                        var result = await Service.ApprovePassAsync(task);
                        if (result.IsValid) { UI.Success("审批通过"); await dialog.CloseAsync(); await pendingTable.RefreshAsync(); }
                        else UI.Error(result.Message);
                    }), "primary");
                    b.Button("退回", this.Callback(async (MouseEventArgs e) =>
                    {
                        // A blank or whitespace-only comment blocks rejection before the
                        // confirmation appears, so a returned application always carries a reason.
                        if (string.IsNullOrWhiteSpace(comment)) { UI.Warning("请输入退回理由"); return; }
                        UI.Confirm("确定退回此申请吗？", async () =>
                        {
                            var task = new SysFlowTask { Id = taskId!, FlowId = flowId, Comment = comment };
                            var result = await Service.ApproveRejectAsync(task);
                            if (result.IsValid) { UI.Success("退回成功"); await dialog.CloseAsync(); await pendingTable.RefreshAsync(); }
                            else UI.Error(result.Message);
                        });
                    }));
                });
            };
            UI.ShowDialog(dialog);
        }
        else
        {
            // In view mode no footer is set, so the dialog only displays the form.
            var dialog = new DialogModel
            {
                Title = "查看表单",
                Width = 820,
                Content = b => b.Component(model.Type, new Dictionary<string, object> { ["Model"] = model }),
            };
            UI.ShowDialog(dialog);
        }
    }
}
