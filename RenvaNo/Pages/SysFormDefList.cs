/*
 * Lists form definitions in a table page and handles create, edit and delete through the approval
 * service. Row actions let the user design the form, open data entry or publish its flow. The set
 * of form IDs with a published flow is read once at init and feeds the publish-status column. A
 * successful publish adds to that set, so the tag updates without reloading the page.
 */
using Known.Blazor;
using RenvaNo.Entities;
using RenvaNo.Services;
using Known;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using System.Linq.Expressions;

namespace RenvaNo.Pages;

[Route("/approval/formdef")]
[Menu("SPGL", "表单定义", "form", 16)]
public class SysFormDefList : BaseTablePage<SysFormDef>
{
    private IApprovalService Service = null!;
    /// <summary>
    /// Holds the IDs of form definitions whose flow is published; it is filled at init and grows
    /// after each successful PublishFlow.
    /// </summary>
    private HashSet<string> PublishedFlowFormIds = [];

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IApprovalService>();

        // 获取所有已发布的流程，建立表单ID集合用于判断是否已发布
        var publishedFlows = await Service.GetPublishedFlowDefsAsync();
        PublishedFlowFormIds = publishedFlows
            .Where(f => !string.IsNullOrWhiteSpace(f.FormDefId))
            .Select(f => f.FormDefId!)
            .ToHashSet();

        // Inline editing is off, so rows are changed through FormDefForm at a width of 800.
        Table.EnableEdit = false;
        Table.FormType = typeof(FormDefForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryFormDefsAsync;
        Table.AddAction("DesignForm", "设计表单");
        Table.AddAction("NewData", "填写表单");
        Table.AddAction("PublishFlow", "发布流程");

        Table.AddColumn(c => c.Code, false).Width(100);
        Table.AddColumn(c => c.Name, false).Width(160).Template((b, r) =>
        {
            b.IconName(r.Icon, r.Name);
        });
        Table.AddColumn(c => c.Description, false).Width(150);
        Table.AddColumn(c => c.PageUrl, false).Width(120);
        Table.AddColumn(c => c.Status, false).Width(80).Template((b, r) =>
        {
            var color = r.Status == "Enabled" ? "green" : "orange";
            var text = r.Status == "Enabled" ? "启用" : "停用";
            b.Tag(text, color);
        });
        // The column is bound to CreateTime, but its template ignores that value and shows whether
        // the row's ID is in PublishedFlowFormIds.
        Table.AddColumn(c => c.CreateTime, true).Width(150).Name("发布状态").Template((b, r) =>
        {
            var isPublished = PublishedFlowFormIds.Contains(r.Id);
            var color = isPublished ? "green" : "orange";
            var text = isPublished ? "已发布" : "未发布";
            b.Tag(text, color);
        });
        Table.AddColumn(c => c.CreateTime, true).Width(150).Name("创建时间").Template((b, r) =>
        {
            b.Text(r.CreateTime.ToString("yyyy-MM-dd HH:mm"));
        });
    }

    /// <summary>
    /// The checks run in order: the form must have a flow definition, the flow must not be
    /// published yet, and it must have at least one node. Each failed check warns and stops before
    /// the confirmation.
    /// </summary>
    public async Task PublishFlow(SysFormDef row)
    {
        var flowDef = await Service.GetFlowDefByFormDefAsync(row.Id);
        if (flowDef == null)
        {
            UI.Warning("请先创建流程定义");
            return;
        }
        if (flowDef.Status == "Published")
        {
            UI.Warning("流程已发布");
            return;
        }

        // 检查是否有流程节点
        var nodes = await Service.GetFlowNodesAsync(flowDef.Id);
        if (nodes.Count == 0)
        {
            UI.Warning("请先配置流程节点");
            return;
        }

        UI.Confirm("确定要发布此表单的审批流程吗？", async () =>
        {
            var res = await Service.PublishFlowDefAsync(flowDef.Id);
            if (res.IsValid)
            {
                // The set is only built at init, so it is updated here for the refreshed table to
                // show the new state.
                PublishedFlowFormIds.Add(row.Id);
                UI.Success("发布成功");
                await Table.RefreshAsync();
            }
            else
            {
                UI.Error(res.Message);
            }
        });
    }

    [Action]
    public void New()
    {
        Table.NewForm(Service.SaveFormDefAsync, new SysFormDef());
    }

    [Action]
    public void Edit(SysFormDef row)
    {
        Table.EditForm(Service.SaveFormDefAsync, row);
    }

    [Action]
    public void DeleteM()
    {
        Table.DeleteM(Service.DeleteFormDefsAsync);
    }

    public void DesignForm(SysFormDef row)
    {
        Navigation.NavigateTo($"/approval/formdesign/{row.Id}");
    }

    public void NewData(SysFormDef row)
    {
        // A blank schema or the empty JSON array "[]" means no fields were designed, so data entry
        // is refused.
        if (string.IsNullOrWhiteSpace(row.Schema) || row.Schema == "[]")
        {
            UI.Warning("该表单尚未设计字段，请先设计表单");
            return;
        }
        Navigation.NavigateTo($"/approval/formentry/{row.Id}");
    }
}
