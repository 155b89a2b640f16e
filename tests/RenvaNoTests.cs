/*
 * Checks the install step and the Usage page. Install seeds form definitions, flow definitions
 * with their nodes, and usage chapters, and a second run adds no duplicates. Reinstalling the form
 * definitions repairs one whose entity type is blank. The Usage page edits and saves a chapter's
 * title and multi-line content.
 */
using AngleSharp.Dom;
using Bunit;
using Known.Blazor;
using RenvaNo.Entities;
using RenvaNo.Pages;

namespace Tests;

public class RenvaNoInstallTests
{
    [Fact]
    public async Task InstallAndMigration_SeedFormsFlowsAndUsageOnce_OverTwoStarts()
    {
        using var app = await TestApp.CreateAsync();
        // TestApp.CreateAsync has already run InstallAsync once, so this second run must add no
        // rows.
        await Web.AppStart.InstallAsync(app.Configuration);
        var db = new Database();

        var forms = await db.QueryListAsync<SysFormDef>();
        Assert.Equal(11, forms.Count);
        Assert.All(forms, f => Assert.False(string.IsNullOrEmpty(f.EntityType)));
        var flows = await db.QueryListAsync<SysFlowDef>();
        Assert.Equal(11, flows.Count);
        var nodes = await db.QueryListAsync<SysFlowNode>();
        // Every flow definition has exactly three nodes.
        Assert.All(flows, f => Assert.Equal(3, nodes.Count(n => n.FlowDefId == f.Id)));
        var usages = await db.QueryListAsync<SysUsage>();
        Assert.Equal(50, usages.Count);
        // Distinct Ids show that no chapter was inserted twice across the two runs.
        Assert.Equal(usages.Count, usages.Select(u => u.Id).Distinct().Count());
    }

    [Fact]
    public async Task Install_PatchesFormDefinitionWithBlankEntityType()
    {
        using var app = await TestApp.CreateAsync();
        var db = new Database();
        var form = await db.QueryByIdAsync<SysFormDef>("FormDef_Leave");
        // A blank EntityType marks the definition for repair; PageUrl is changed as well to show
        // that the repair rewrites it too.
        form.EntityType = "";
        form.PageUrl = "/old";
        await db.SaveAsync(form);

        await RenvaNo.RenvaNoApp.OnInstallFormDefs(db, new Known.Models.InstallInfo { CompNo = "RENVANO", AdminName = "admin" }, null);

        form = await db.QueryByIdAsync<SysFormDef>("FormDef_Leave");
        Assert.Equal(typeof(RenvaNo.Entities.OA.LeaveRequest).FullName, form.EntityType);
        Assert.Equal("/oa/leave", form.PageUrl);
    }
}

public class UsageTests
{
    [Fact]
    public async Task Usage_ShowsChapter_AndEditSavesTitleAndMultiLineContent()
    {
        using var app = await TestApp.CreateAsync();
        using var ctx = app.CreateBunit();
        var page = ctx.Render<Usage>();

        page.WaitForAssertion(() => Assert.Contains("关于系统", page.Markup));
        page.Find("[title='关于系统']").Click();
        page.WaitForAssertion(() => Assert.DoesNotContain("请选择左侧章节查看内容", page.Markup));

        // The edit link swaps the chapter text for a form with a title input and a content text
        // area.
        page.FindAll(".kui-icon-link").First(e => e.TextContent.Contains("修改")).Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".right .kui-form-row input")));
        var title = page.Find(".right .kui-form-row input");
        var content = page.Find(".right .kui-form-row textarea");
        var contentBox = page.FindComponent<AntDesign.TextArea>().Instance;
        title.Input("关于本系统");
        // Input, change and blur together imitate a user leaving the title field before typing the
        // content.
        title.Change("关于本系统");
        title.Blur();
        Assert.Same(contentBox, page.FindComponent<AntDesign.TextArea>().Instance); // the box being typed into stays
        content.Input("第一行\n第二行");
        content.Change("第一行\n第二行");
        page.FindAll(".kui-icon-link").First(e => e.TextContent.Contains("保存")).Click();

        // The form rows disappear once saving returns the page to view mode.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".right .kui-form-row")));
        var saved = await new Database().QueryByIdAsync<SysUsage>("Usage_About");
        Assert.Equal(("关于本系统", "第一行\n第二行"), (saved?.Title, saved?.Content));
    }
}
