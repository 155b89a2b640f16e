/*
 * Lists flow definitions and edits them through IApprovalService, with a dialog for configuring
 * each definition's nodes and an action to publish it. SysFlowDefList binds its table query and
 * its save and delete actions directly to the service. ConfigNodes opens a dialog that hosts
 * FlowNodeConfig and passes the chosen definition's Id as a parameter. FlowNodeConfig lists that
 * definition's nodes by adding the Id as a query filter, and it creates new nodes already linked
 * to the definition. Publish requires the definition to be unpublished and to have at least one
 * node before it asks for confirmation.
 */
using System.Linq.Expressions;
using Known;
using Known.Blazor;
using Known.Entities;
using Known.Extensions;
using RenvaNo.Entities;
using RenvaNo.Services;
using Microsoft.AspNetCore.Components;

namespace RenvaNo.Pages;

/// <summary>
/// 流程定义列表页面。
/// </summary>
[Route("/approval/flowdef")]
[Menu("SPGL", "流程定义", "branches", 15)]
public class SysFlowDefList : BaseTablePage<SysFlowDef>
{
    IApprovalService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IApprovalService>();
        Table.EnableEdit = false;
        Table.FormType = typeof(FlowDefForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryFlowDefsAsync;

        Table.AddAction(nameof(ConfigNodes), "配置节点");
        Table.AddAction(nameof(Publish), "发布流程");

        Table.AddColumn(c => c.Code, false).Width(100);
        Table.AddColumn(c => c.Name, false).Width(100);
        Table.AddColumn(c => c.FormDefId, false).Width(100);
        Table.AddColumn(c => c.Description, false).Width(100);
        Table.AddColumn(c => c.FlowConfig, false).Width(100);
        // Any status other than Published, including an empty one, is shown as draft.
        Table.AddColumn(c => c.Status, false).Template(r => b =>
        {
            var color = r.Status == "Published" ? "green" : "orange";
            var text = r.Status == "Published" ? "已发布" : "草稿";
            b.Tag(text, color);
        });
    }

    [Action]
    public void New() => Table.NewForm(Service.SaveFlowDefAsync, new SysFlowDef());

    [Action]
    public void Edit(SysFlowDef row) => Table.EditForm(Service.SaveFlowDefAsync, row);

    [Action]
    public void DeleteM() => Table.DeleteM(Service.DeleteFlowDefsAsync);

    /// <summary>
    /// 配置节点 - 打开节点配置弹窗。
    /// </summary>
    public void ConfigNodes(SysFlowDef row)
    {
        // The dialog body renders FlowNodeConfig with FlowDefId set from the row. The 0 and 1 are
        // render-tree sequence numbers.
        var model = new DialogModel
        {
            Title = "配置节点 - " + row.Name,
            Width = 900,
            Content = builder =>
            {
                builder.OpenComponent<FlowNodeConfig>(0);
                builder.AddAttribute(1, nameof(FlowNodeConfig.FlowDefId), row.Id);
                builder.CloseComponent();
            }
        };
        UI.ShowDialog(model);
    }

    public async Task Publish(SysFlowDef row)
    {
        if (row.Status == "Published")
        {
            UI.Warning("流程已发布");
            return;
        }

        // The node count is checked before the confirmation is shown, so a definition without
        // nodes never reaches PublishFlowDefAsync.
        var nodes = await Service.GetFlowNodesAsync(row.Id!);
        if (nodes.Count == 0)
        {
            UI.Warning("请先配置流程节点");
            return;
        }

        UI.Confirm("确定要发布此流程吗？", async () =>
        {
            var result = await Service.PublishFlowDefAsync(row.Id!);
            if (result.IsValid)
            {
                UI.Success("发布成功");
                // Refreshing reloads the list so that the status tag shows the published state.
                await Table.RefreshAsync();
            }
            else
            {
                UI.Error(result.Message);
            }
        });
    }
}

/// <summary>
/// 流程节点配置（作为弹窗内容使用）。
/// </summary>
internal class FlowNodeConfig : BaseTablePage<SysFlowNode>
{
    IApprovalService Service = null!;

    [Parameter] public string FlowDefId { get; set; } = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IApprovalService>();
        Table.EnableEdit = false;
        Table.FormType = typeof(FlowNodeForm);
        Table.Form = new FormInfo { Width = 600, SmallLabel = true };
        Table.OnQuery = QueryNodesAsync;

        Table.AddColumn(c => c.NodeCode, false).Width(100);
        Table.AddColumn(c => c.NodeName, false).Width(120);
        Table.AddColumn(c => c.NodeType, false).Width(100).Template(r => b =>
        {
            var text = r.NodeType switch
            {
                "Start" => "开始",
                "Approval" => "审批",
                "Condition" => "条件",
                "End" => "结束",
                _ => r.NodeType,
            };
            b.Tag(text);
        });
        Table.AddColumn(c => c.ApproverType, false).Width(100).Template(r => b =>
        {
            // Unknown approver types show a dash, whereas the node type column falls back to the
            // raw value.
            var text = r.ApproverType switch
            {
                "User" => "指定用户",
                "Role" => "指定角色",
                "Dept" => "指定部门",
                "Starter" => "发起人",
                "Leader" => "上级领导",
                _ => "-",
            };
            b.Text(text);
        });
        Table.AddColumn(c => c.ApproverNames, false).Width(150);
        Table.AddColumn(c => c.OrderNo, false).Width(80).Align("center");
    }

    private Task<PagingResult<SysFlowNode>> QueryNodesAsync(PagingCriteria criteria)
    {
        // The FlowDefId filter is added before delegating, so the shared node query returns only
        // this definition's nodes.
        criteria.SetQuery(nameof(SysFlowNode.FlowDefId), FlowDefId);
        return Service.QueryNodesAsync(criteria);
    }

    [Action]
    public void New()
    {
        // The new node carries the parent id, so saving links it to the definition that this
        // dialog was opened for.
        var node = new SysFlowNode { FlowDefId = FlowDefId };
        Table.NewForm(Service.SaveFlowNodeAsync, node);
    }

    [Action]
    public void Edit(SysFlowNode row) => Table.EditForm(Service.SaveFlowNodeAsync, row);

    [Action]
    public void Delete(SysFlowNode row) => Table.Delete(Service.DeleteFlowNodeAsync, row);
}
