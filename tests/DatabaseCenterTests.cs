/*
 * Checks the database browser. The DatabaseCenter page shows a tab per entity type and loads rows
 * into the selected tab. DatabaseTableService pages and filters a table named by string.
 */
using Bunit;
using Known.Entities;
using RenvaNo.Entities;
using RenvaNo.Models;
using RenvaNo.Pages;

namespace Tests;

public class DatabaseCenterTests
{
    [Fact]
    public async Task Page_HasTabPerEntity_ShowsTableRows_TablelessClassShowsNoCrash()
    {
        using var app = await TestApp.CreateAsync();
        using var ctx = app.CreateBunit();
        var page = ctx.Render<DatabaseCenter>();

        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".ant-tabs-tab")));
        var tabs = page.FindAll(".ant-tabs-tab").Select(t => t.TextContent.Trim()).ToList();
        Assert.Contains("SysUser", tabs);
        Assert.Contains("SysFlowNode", tabs);
        Assert.Contains("LeaveRequest", tabs);
        // Selecting SysFlowNode must load its rows, which include FlowDef_Expense.
        page.FindAll(".ant-tabs-tab").First(t => t.TextContent.Trim() == "SysFlowNode").Click();
        page.WaitForAssertion(() => Assert.Contains("FlowDef_Expense", page.Markup));
        // ConversationView also gets a tab; selecting it only has to make the tab active without
        // the render failing.
        page.FindAll(".ant-tabs-tab").First(t => t.TextContent.Trim() == nameof(ConversationView)).Click();
        page.WaitForAssertion(() => Assert.Contains("ant-tabs-tab-active", page.FindAll(".ant-tabs-tab").First(t => t.TextContent.Trim() == nameof(ConversationView)).ClassName));
    }

    [Fact]
    public async Task GetTableAsync_PagesAndFiltersTheNamedTable()
    {
        using var app = await TestApp.CreateAsync();
        // Built from a fresh scope so its dependencies come from the app's container.
        var svc = ActivatorUtilities.CreateInstance<DatabaseTableService>(app.Services.CreateScope().ServiceProvider);
        // Expense is a partial value: every matched row has FlowDefId FlowDef_Expense. There are 3
        // in all, split 2 and 1 over pages of 2.
        var criteria = new PagingCriteria { PageSize = 2, Query = [new QueryInfo(nameof(SysFlowNode.FlowDefId), "Expense")] };

        var first = await svc.GetTableAsync<SysFlowNode>(criteria, nameof(SysFlowNode));
        criteria.PageIndex = 2;
        var second = await svc.GetTableAsync<SysFlowNode>(criteria, nameof(SysFlowNode));
        Assert.Equal((3, 2, 1), (first.TotalCount, first.PageData.Count, second.PageData.Count));
        Assert.All(first.PageData.Concat(second.PageData), n => Assert.Equal("FlowDef_Expense", n.FlowDefId));
        // Null criteria count the whole table.
        Assert.Equal(33, (await svc.GetTableAsync<SysFlowNode>(null, nameof(SysFlowNode))).TotalCount);
    }
}
