/*
 * Shows an approval task centre with three tabs (pending tasks, finished tasks and the user's own
 * applications) and a refresh button, and opens a form dialog for whichever row the user acts on.
 * Both services are created in OnInitPageAsync, and every action handler uses them afterwards.
 * Task rows go through ViewFormDialog and the user's own rows go through ViewMyForm. Each first
 * tries a dynamic form, a form definition plus form data rendered by DynamicFormDialog, and
 * otherwise falls back to entity forms picked by URL in three switch methods. Those switch methods
 * load the entity from OAService and hand it to ShowEditFormDialog or ShowFormDialog. A successful
 * approve, reject, save, submit or delete closes its dialog and refreshes the affected table.
 */
using Known;
using Known.Blazor;
using Known.Extensions;
using Known.WorkFlows;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using OA.Entities;
using OA.Services;

namespace OA.Pages;

/// <summary>
/// 审批任务中心页面实现。
/// <para>功能：待审批、已审批、我的申请三个选项卡，支持审批通过/退回。</para>
/// </summary>
[Route("/approval/task")]
[Menu("SPGL", "审批任务", "audit", 11)]
public partial class ApprovalTaskCenter : BaseTabPage
{
    /// <summary>
    /// Used for flow, task and form lookups and for approve, reject and draft deletion; it stays
    /// null until OnInitPageAsync has run.
    /// </summary>
    IApprovalService Service;
    /// <summary>
    /// Used to load, save and submit the business entities that the URL-keyed switch methods map
    /// to.
    /// </summary>
    IOAService OAService;

    /// <summary>
    /// Refreshed after every approval action; those handlers call RefreshAsync without a null
    /// check, unlike the refresh button.
    /// </summary>
    TableModel<SysFlowTask> pendingTable;
    TableModel<SysFlowTask> doneTable;
    TableModel<SysFlow> myTable;

    /// <summary>
    /// Base initialisation runs first, then both services are created before the tabs and button
    /// are registered, because every handler reached from them uses the services.
    /// </summary>
    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IApprovalService>();
        OAService = await CreateServiceAsync<IOAService>();

        Tab.Right = b =>
        {
            // Each table is refreshed only if it has been created, so the button works even before
            // a tab has been opened.
            b.Button("刷新", this.Callback<MouseEventArgs>(async e =>
            {
                if (pendingTable != null) await pendingTable.RefreshAsync();
                if (doneTable != null) await doneTable.RefreshAsync();
                if (myTable != null) await myTable.RefreshAsync();
            }));
        };
        Tab.AddTab("待审批", BuildPendingGrid);
        Tab.AddTab("已审批", BuildDoneGrid);
        Tab.AddTab("我的申请", BuildMyGrid);
    }

    /// <summary>
    /// 查看审批任务表单。
    /// </summary>
    public async Task ViewForm(SysFlowTask row)
    {
        // Only a task whose Status is "Pending" opens in approve mode. Any other status passes a
        // null mode, which ViewFormDialog treats as read-only: the title becomes "查看表单" and no
        // table is refreshed on completion.
        string mode = row.Status == "Pending" ? "approve" : null;
        await ViewFormDialog(row.Id, mode);
    }

    /// <summary>
    /// 通过审批任务。
    /// </summary>
    public async Task ApprovePass(SysFlowTask row)
    {
        // Does not approve directly; it opens the approve-mode dialog so the approver can see the
        // form and enter a comment first.
        await ViewFormDialog(row.Id, "approve");
    }

    /// <summary>
    /// 退回审批任务。
    /// </summary>
    public async Task ApproveReject(SysFlowTask row)
    {
        UI.Confirm("确定要退回吗？（退回后申请人可修改后重新提交）", async () =>
        {
            // The comment is overwritten with a fixed text, so anything already in row.Comment is
            // replaced before the reject call.
            row.Comment = "退回";
            var result = await Service.ApproveRejectAsync(row);
            if (result.IsValid)
            {
                UI.Success("退回成功");
                // Only the pending list is refreshed; the finished list keeps its old rows until
                // the refresh button is pressed.
                await pendingTable.RefreshAsync();
            }
            else
            {
                UI.Error(result.Message);
            }
        });
    }

    /// <summary>
    /// 查看我的申请表单。
    /// <para>优先从 SysFlow.BizId 查询 SysFormData 获取完整数据，按 FormDef.PageUrl 动态路由。</para>
    /// </summary>
    public async Task ViewMyForm(SysFlow row)
    {
        // A row with no BizId has nothing to look up, so the user gets a message and no service
        // call is made.
        if (string.IsNullOrWhiteSpace(row.BizId))
        {
            UI.Info("暂无可查看的表单数据");
            return;
        }

        // BizId is first treated as a form-data id. If the form data or its definition is missing,
        // the code falls through to the URL-based fallback below.
        SysFormData formData = await Service.GetFormDataAsync(row.BizId);
        if (formData != null)
        {
            SysFormDef formDef = await Service.GetFormDefAsync(formData.FormDefId);
            if (formDef != null)
            {
                // A definition with a PageUrl routes to the entity dialogs keyed by that URL. In
                // this branch, edit versus view is decided by the flow's BizStatus ("Draft" or
                // "Fail"). Without a PageUrl, the decision uses the form data's own Status
                // ("Draft" or "Rejected") instead, which is a different field with different
                // values.
                if (!string.IsNullOrWhiteSpace(formDef.PageUrl))
                {
                    if (row.BizStatus == "Draft" || row.BizStatus == "Fail")
                    {
                        await ShowEntityEditDialogAsync(formDef.PageUrl, row.BizId, row.Id);
                    }
                    else
                    {
                        await ShowEntityViewDialogAsync(formDef.PageUrl, row.BizId, row.Id);
                    }
                }
                else if (formData.Status == "Draft" || formData.Status == "Rejected")
                {
                    // The dialog is built before its Content is assigned so that the completion
                    // callback can capture it and close it. After an edit-mode action it also
                    // refreshes the applicant's own list.
                    var dialog = new DialogModel
                    {
                        Title = "编辑表单",
                        Width = 800,
                    };
                    dialog.Content = b => b.Component<DynamicFormDialog>()
                        .Set(c => c.FormDef, formDef)
                        .Set(c => c.FormData, formData)
                        .Set(c => c.Mode, "edit")
                        .Set(c => c.OnActionCompleted, EventCallback.Factory.Create(this, async () =>
                        {
                            await dialog.CloseAsync();
                            await myTable.RefreshAsync();
                        })).Build();
                    UI.ShowDialog(dialog);
                }
                else
                {
                    // Read-only dynamic view: no Mode and no completion callback are set, so there
                    // is nothing to refresh.
                    var dialog = new DialogModel
                    {
                        Title = "查看表单",
                        Width = 800,
                        Content = b => b.Component<DynamicFormDialog>()
                            .Set(c => c.FormDef, formDef)
                            .Set(c => c.FormData, formData).Build(),
                    };
                    UI.ShowDialog(dialog);
                }
                // Returning here stops the URL fallback whenever a form definition was found, even
                // if it produced only a view.
                return;
            }
        }

        // 兼容旧数据：从 BizUrl 或 BizId 加载实体
        if (row.BizStatus == "Draft" || row.BizStatus == "Fail")
        {
            // A draft or failed flow with a BizUrl opens the editable entity form. Without a
            // BizUrl it drops to the next check, which also needs BizUrl, so it ends at the info
            // message.
            if (!string.IsNullOrWhiteSpace(row.BizUrl))
            {
                await ShowEntityEditDialogAsync(row.BizUrl, row.BizId, row.Id);
                return;
            }
        }

        // Every other status, or a draft that reached here, opens the read-only entity form when a
        // BizUrl exists.
        if (!string.IsNullOrWhiteSpace(row.BizUrl))
        {
            await ShowEntityViewDialogAsync(row.BizUrl, row.BizId, row.Id);
            return;
        }

        UI.Info("暂无可查看的表单数据");
    }

    /// <summary>
    /// 删除草稿。
    /// </summary>
    public async Task DeleteDraft(SysFlow row)
    {
        // The status is checked before asking for confirmation, so non-draft rows never reach the
        // delete call.
        if (row.BizStatus != "Draft")
        {
            UI.Error("仅草稿状态的表单可删除");
            return;
        }

        UI.Confirm($"确定删除「{row.BizName}」草稿吗？", async () =>
        {
            // On success only the applicant's list is refreshed; on failure the service message is
            // shown and the row stays.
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
    /// 根据实体类型显示表单对话框。
    /// </summary>
    private async Task ViewFormDialog(string taskId, string mode)
    {
        // Both lookups run up front, but the flow is only consulted when the task info has no
        // FormDefId.
        var flow = await Service.GetFlowByTaskIdAsync(taskId);
        var task = await Service.GetFormTaskInfoAsync(taskId);

        // 优先使用 FormDef + FormData 动态模式
        if (task != null && !string.IsNullOrWhiteSpace(task.FormDefId))
        {
            var formDef = await Service.GetFormDefAsync(task.FormDefId);
            var formData = await Service.GetFormDataAsync(task.FormDataId);
            // Both the definition and the data must exist; if either is missing, the URL fallback
            // is not tried.
            if (formDef == null || formData == null)
            {
                UI.Info("表单数据不存在");
                return;
            }

            var dialog = new DialogModel
            {
                Title = mode == "approve" ? "审批表单" : "查看表单",
                Width = 800,
            };
            // DynamicFormDialog receives the mode, so the same component serves approval and
            // viewing.
            dialog.Content = b => b.Component<DynamicFormDialog>()
                .Set(c => c.FormDef, formDef)
                .Set(c => c.FormData, formData)
                .Set(c => c.Mode, mode)
                .Set(c => c.TaskId, task.TaskId)
                .Set(c => c.FlowId, task.FlowId)
                .Set(c => c.OnActionCompleted, EventCallback.Factory.Create(this, async () =>
                {
                    await dialog.CloseAsync();
                    // Only approve mode refreshes the pending list, because viewing changes
                    // nothing.
                    if (mode == "approve") await pendingTable.RefreshAsync();
                })).Build();
            UI.ShowDialog(dialog);
            return;
        }

        // 兼容旧数据：从 BizUrl 或 BizId 加载实体
        if (flow != null)
        {
            // A flow with a BizUrl uses the entity dialog keyed by that URL, with the approval
            // variant only in approve mode.
            if (!string.IsNullOrWhiteSpace(flow.BizUrl))
            {
                if (mode == "approve")
                {
                    await ShowEntityApproveDialogAsync(flow.BizUrl, flow.BizId, taskId, flow.Id);
                }
                else
                {
                    await ShowEntityViewDialogAsync(flow.BizUrl, flow.BizId, flow.Id);
                }
                return;
            }

            // Without a BizUrl, BizId is tried as a form-data id. Here the dialog gets the taskId
            // argument and flow.Id, because no task info was found.
            if (!string.IsNullOrWhiteSpace(flow.BizId))
            {
                // 尝试从 FormData 加载
                var formData = await Service.GetFormDataAsync(flow.BizId);
                if (formData != null && !string.IsNullOrWhiteSpace(formData.FormDefId))
                {
                    var formDef = await Service.GetFormDefAsync(formData.FormDefId);
                    if (formDef != null)
                    {
                        var dialog = new DialogModel
                        {
                            Title = mode == "approve" ? "审批表单" : "查看表单",
                            Width = 800,
                        };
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
                            })).Build();
                        UI.ShowDialog(dialog);
                        return;
                    }
                }
            }

            // When no form could be rendered, approve mode falls back to a bare confirmation. It
            // passes with an empty comment and sets no FlowId on the task.
            if (mode == "approve")
            {
                UI.Confirm("确定审批通过吗？", async () =>
                {
                    var flowTask = new SysFlowTask { Id = taskId, Comment = "" };
                    var result = await Service.ApprovePassAsync(flowTask);
                    if (result.IsValid)
                    {
                        UI.Success("审批成功");
                        await pendingTable.RefreshAsync();
                    }
                    else
                    {
                        UI.Error(result.Message);
                    }
                });
            }
            else
            {
                UI.Info("暂无可查看的表单数据");
            }
        }
        else
        {
            // Reached only when the task info had no form definition and no flow was found for the
            // task id.
            UI.Info("任务数据不存在");
        }
    }

    /// <summary>
    /// 根据实体类型显示编辑对话框（兼容旧数据）。
    /// </summary>
    private async Task ShowEntityEditDialogAsync(string bizUrl, string bizId, string flowId)
    {
        // Maps each known URL to its entity loader, form component and save/submit pair. For
        // example, "/oa/leave" loads the leave request by bizId and shows LeaveRequestForm wired
        // to SaveLeaveRequestAsync and SubmitLeaveRequestAsync.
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
                // An unknown URL leaves this page and navigates to it, so no dialog is shown and
                // the flow id is not used.
                Navigation.NavigateTo(bizUrl);
                break;
        }
    }

    /// <summary>
    /// 根据实体类型显示查看对话框（兼容旧数据）。
    /// </summary>
    private async Task ShowEntityViewDialogAsync(string bizUrl, string bizId, string flowId = null)
    {
        // Same URL mapping as the edit variant, but with no mode or task id, so ShowFormDialog
        // builds a read-only dialog without action buttons.
        switch (bizUrl)
        {
            case "/oa/expense":
                var expense = await OAService.GetExpenseAsync(bizId);
                ShowFormDialog(expense, typeof(ExpenseForm), null, null, flowId);
                break;
            case "/oa/trip":
                var trip = await OAService.GetTripAsync(bizId);
                ShowFormDialog(trip, typeof(BusinessTripForm), null, null, flowId);
                break;
            case "/oa/vehicle":
                var vehicle = await OAService.GetVehicleAsync(bizId);
                ShowFormDialog(vehicle, typeof(VehicleUsageForm), null, null, flowId);
                break;
            case "/oa/seal":
                var seal = await OAService.GetSealAsync(bizId);
                ShowFormDialog(seal, typeof(SealUsageForm), null, null, flowId);
                break;
            case "/oa/overtime":
                var overtime = await OAService.GetOvertimeAsync(bizId);
                ShowFormDialog(overtime, typeof(OvertimeForm), null, null, flowId);
                break;
            case "/oa/contract":
                var contract = await OAService.GetContractAsync(bizId);
                ShowFormDialog(contract, typeof(ContractForm), null, null, flowId);
                break;
            case "/oa/purchase":
                var purchase = await OAService.GetPurchaseAsync(bizId);
                ShowFormDialog(purchase, typeof(PurchaseForm), null, null, flowId);
                break;
            case "/oa/recruitment":
                var recruitment = await OAService.GetRecruitmentAsync(bizId);
                ShowFormDialog(recruitment, typeof(RecruitmentForm), null, null, flowId);
                break;
            case "/oa/meeting":
                var meeting = await OAService.GetMeetingAsync(bizId);
                ShowFormDialog(meeting, typeof(MeetingForm), null, null, flowId);
                break;
            case "/oa/leave":
                var leave = await OAService.GetLeaveRequestAsync(bizId);
                ShowFormDialog(leave, typeof(LeaveRequestForm), null, null, flowId);
                break;
            default:
                Navigation.NavigateTo(bizUrl);
                break;
        }
    }

    /// <summary>
    /// 根据实体类型显示审批对话框（兼容旧数据）。
    /// </summary>
    private async Task ShowEntityApproveDialogAsync(string bizUrl, string bizId, string taskId, string flowId)
    {
        // Same URL mapping, passing "approve" and the task id so ShowFormDialog adds the comment
        // box and the pass and reject buttons.
        switch (bizUrl)
        {
            case "/oa/expense":
                var expense = await OAService.GetExpenseAsync(bizId);
                ShowFormDialog(expense, typeof(ExpenseForm), "approve", taskId, flowId);
                break;
            case "/oa/trip":
                var trip = await OAService.GetTripAsync(bizId);
                ShowFormDialog(trip, typeof(BusinessTripForm), "approve", taskId, flowId);
                break;
            case "/oa/vehicle":
                var vehicle = await OAService.GetVehicleAsync(bizId);
                ShowFormDialog(vehicle, typeof(VehicleUsageForm), "approve", taskId, flowId);
                break;
            case "/oa/seal":
                var seal = await OAService.GetSealAsync(bizId);
                ShowFormDialog(seal, typeof(SealUsageForm), "approve", taskId, flowId);
                break;
            case "/oa/overtime":
                var overtime = await OAService.GetOvertimeAsync(bizId);
                ShowFormDialog(overtime, typeof(OvertimeForm), "approve", taskId, flowId);
                break;
            case "/oa/contract":
                var contract = await OAService.GetContractAsync(bizId);
                ShowFormDialog(contract, typeof(ContractForm), "approve", taskId, flowId);
                break;
            case "/oa/purchase":
                var purchase = await OAService.GetPurchaseAsync(bizId);
                ShowFormDialog(purchase, typeof(PurchaseForm), "approve", taskId, flowId);
                break;
            case "/oa/recruitment":
                var recruitment = await OAService.GetRecruitmentAsync(bizId);
                ShowFormDialog(recruitment, typeof(RecruitmentForm), "approve", taskId, flowId);
                break;
            case "/oa/meeting":
                var meeting = await OAService.GetMeetingAsync(bizId);
                ShowFormDialog(meeting, typeof(MeetingForm), "approve", taskId, flowId);
                break;
            case "/oa/leave":
                var leave = await OAService.GetLeaveRequestAsync(bizId);
                ShowFormDialog(leave, typeof(LeaveRequestForm), "approve", taskId, flowId);
                break;
            default:
                Navigation.NavigateTo(bizUrl);
                break;
        }
    }

    /// <summary>
    /// 显示编辑表单对话框。
    /// </summary>
    private void ShowEditFormDialog<T>(T entity, Type formType, Func<T, Task<Result>> onSave, Func<T, Task<Result>> onSubmit, string flowId = null) where T : class, new()
    {
        // The loaded entity becomes the model's Data; the form edits that object, and the same
        // object is passed to onSave or onSubmit.
        var model = new FormModel<T>(this, false)
        {
            Data = entity,
            Type = formType,
            Info = new FormInfo { Width = 800, SmallLabel = true },
        };

        // The dialog is 820 wide around an 800-wide form. The component of formType gets the model
        // through its "Model" parameter.
        var dialog = new DialogModel
        {
            Title = "编辑表单",
            Width = 820,
            Content = b => b.Component(model.Type, new Dictionary<string, object> { ["Model"] = model }),
        };

        // The buttons are attached to the form model's footer rather than to the dialog.
        model.Footer = b => b.FormAction(() =>
        {
            // Saving a draft and submitting behave the same on the page: on success the dialog
            // closes and the applicant's list refreshes; on failure the dialog stays open with the
            // service message.
            b.Button("存草稿", this.Callback<MouseEventArgs>(async e =>
            {
                var result = await onSave(model.Data);
                if (result.IsValid)
                {
                    UI.Success("保存成功");
                    await dialog.CloseAsync();
                    await myTable.RefreshAsync();
                }
                else
                {
                    UI.Error(result.Message);
                }
            }));
            b.Button("提交审批", this.Callback<MouseEventArgs>(async e =>
            {
                var result = await onSubmit(model.Data);
                if (result.IsValid)
                {
                    UI.Success("提交成功");
                    await dialog.CloseAsync();
                    await myTable.RefreshAsync();
                }
                else
                {
                    UI.Error(result.Message);
                }
            }), "primary");
        });

        UI.ShowDialog(dialog);
    }

    /// <summary>
    /// 显示查看/审批表单对话框。
    /// </summary>
    private void ShowFormDialog<T>(T entity, Type formType, string mode = null, string taskId = null, string flowId = null) where T : class, new()
    {
        // The model is marked as view-only in both modes, so even during approval the entity
        // fields cannot be edited.
        var model = new FormModel<T>(this, false)
        {
            Action = "查看",
            IsView = true,
            Data = entity,
            Type = formType,
            Info = new FormInfo { Width = 800, SmallLabel = true },
        };

        if (mode == "approve")
        {
            // This local is captured by both the content and footer closures. ValueChanged writes
            // each edit back to it, so the buttons read the latest text when clicked.
            string comment = "";
            var dialog = new DialogModel
            {
                Title = "审批表单",
                Width = 820,
                Content = b =>
                {
                    b.Component(model.Type, new Dictionary<string, object> { ["Model"] = model });
                    b.TextArea("审批意见", new InputModel<string>
                    {
                        Value = comment,
                        ValueChanged = EventCallback.Factory.Create<string>(this, v => comment = v),
                        Rows = 3,
                    });
                },
            };

            dialog.Footer = b => b.FormAction(() =>
            {
                b.Button("审批通过", this.Callback<MouseEventArgs>(async e =>
                {
                    // Passing does not require a comment; an empty comment is sent as is, together
                    // with the task and flow ids given to this method.
                    var result = await Service.ApprovePassAsync(new SysFlowTask { Id = taskId, FlowId = flowId, Comment = comment });
                    if (result.IsValid)
                    {
                        UI.Success("审批通过");
                        await dialog.CloseAsync();
                        await pendingTable.RefreshAsync();
                    }
                    else
                    {
                        UI.Error(result.Message);
                    }
                }), "primary");
                b.Button("退回", this.Callback<MouseEventArgs>(async e =>
                {
                    // Rejecting needs a non-blank comment, checked before the confirmation so that
                    // the user is not asked to confirm an empty reason.
                    if (string.IsNullOrWhiteSpace(comment))
                    {
                        UI.Warning("请输入退回理由");
                        return;
                    }
                    UI.Confirm("确定退回此申请吗？", async () =>
                    {
                        var result = await Service.ApproveRejectAsync(new SysFlowTask { Id = taskId, FlowId = flowId, Comment = comment });
                        if (result.IsValid)
                        {
                            UI.Success("退回成功");
                            await dialog.CloseAsync();
                            await pendingTable.RefreshAsync();
                        }
                        else
                        {
                            UI.Error(result.Message);
                        }
                    });
                }));
            });

            UI.ShowDialog(dialog);
        }
        else
        {
            // Without approve mode, the dialog has no footer and only displays the entity.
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
