/*
 * Renders the task center's three grids: tasks waiting for the current user, tasks the user has
 * handled, and flows the user started. Each builder makes its TableModel the first time it renders
 * and stores it in a field, so later renders reuse that same model. Rows come from the model's
 * OnQuery, which points at a Service method. Row actions name page methods through nameof, so
 * renaming one of those methods also changes the action it is bound to.
 */
using Known.Blazor;
using Known.Extensions;
using Known.WorkFlows;
using Microsoft.AspNetCore.Components.Rendering;
using RenvaNo.Entities;

namespace RenvaNo.Pages;

/// <summary>
/// The three grids of the task center: each builds its table once, keeps it in its field so the
/// Refresh button and the row actions can re-query it, and renders it.
/// </summary>
public partial class ApprovalTaskCenter
{
    /// <summary>
    /// 待审批：当前用户待处理的任务，可查看、通过、退回。
    /// </summary>
    private void BuildPendingGrid(RenderTreeBuilder builder)
    {
        // Without this null check, every render would build a new model and replace the one the
        // field holds for later re-queries.
        if (pendingTable == null)
        {
            pendingTable = new TableModel<SysFlowTask>(this) { Name = "待审批", EnableEdit = false, OnQuery = Service.GetMyPendingTasksAsync };
            pendingTable.AddColumn(c => c.FlowName).Name("流程名称").Width(150);
            pendingTable.AddColumn(c => c.BizName).Name("业务名称").Width(200);
            // This column has no Name call, so it keeps the header the column gets by default.
            pendingTable.AddColumn(c => c.NodeName).Width(120);
            pendingTable.AddColumn(c => c.ApplyBy).Name("申请人").Width(100);
            pendingTable.AddColumn(c => c.CreateTime).Name("到达时间").Width(140);
            // The action name is the method name, so the string always matches the method it
            // calls.
            pendingTable.AddAction(nameof(ViewForm), "查看");
            pendingTable.AddAction(nameof(ApprovePass), "通过");
            pendingTable.AddAction(nameof(ApproveReject), "退回");
        }
        builder.Table(pendingTable);
    }

    /// <summary>
    /// 已审批：当前用户处理过的任务，每个流程一行。
    /// </summary>
    private void BuildDoneGrid(RenderTreeBuilder builder)
    {
        if (doneTable == null)
        {
            doneTable = new TableModel<SysFlowTask>(this) { Name = "已审批", EnableEdit = false, OnQuery = Service.GetMyDoneTasksAsync };
            doneTable.AddColumn(c => c.FlowName).Name("流程名称").Width(150);
            doneTable.AddColumn(c => c.BizName).Name("业务名称").Width(200);
            doneTable.AddColumn(c => c.NodeName).Width(120);
            // The raw Result code is shown as a tag whose text and color come from
            // LeaveStatus.GetName and GetColor.
            doneTable.AddColumn(c => c.Result).Name("审批结果").Width(100).Template((b, r) => b.Tag(LeaveStatus.GetName(r.Result), LeaveStatus.GetColor(r.Result)));
            doneTable.AddColumn(c => c.Comment).Name("审批意见").Width(200);
            doneTable.AddColumn(c => c.FinishTime).Name("处理时间").Width(140);
            doneTable.AddAction(nameof(ViewForm), "查看");
        }
        builder.Table(doneTable);
    }

    /// <summary>
    /// 我的申请：当前用户发起的流程，可查看，草稿可删除。
    /// </summary>
    private void BuildMyGrid(RenderTreeBuilder builder)
    {
        if (myTable == null)
        {
            // Rows here are SysFlow records, not tasks, so the columns read flow fields such as
            // BizStatus and CurrStep.
            myTable = new TableModel<SysFlow>(this) { Name = "我的申请", EnableEdit = false, OnQuery = Service.GetMyFlowTasksAsync };
            myTable.AddColumn(c => c.FlowName).Name("流程名称").Width(150);
            myTable.AddColumn(c => c.BizName).Name("业务名称").Width(200);
            myTable.AddColumn(c => c.BizStatus).Name("状态").Width(100).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
            myTable.AddColumn(c => c.CurrStep).Name("当前步骤").Width(120);
            myTable.AddColumn(c => c.ApplyTime).Name("申请时间").Width(140);
            myTable.AddAction(nameof(ViewMyForm), "查看");
            // The grid adds this action to every row; any limit to drafts is left to DeleteDraft.
            myTable.AddAction(nameof(DeleteDraft), "删除");
        }
        builder.Table(myTable);
    }
}
