/*
 * Shared helpers and tests for the approval module's form definitions, the field designer page and
 * flow definitions. The Forms helpers seed a form def and a flow with its nodes through
 * IApprovalService, asserting each save on the way. They also render pages under bUnit beside a
 * dialog host and act on them through the renderer, retrying when a re-render has replaced an
 * event handler. The tests use these helpers to combine direct service calls with clicks and
 * typing in the rendered pages. Results are then checked both in the markup and in what the
 * service stores.
 */
using AngleSharp.Dom;
using Bunit;
using Bunit.Rendering;
using Microsoft.AspNetCore.Components;
using Known.Components;
using Known.Entities;
using RenvaNo.Entities;
using RenvaNo.Pages;
using RenvaNo.Services;

namespace Tests;

/// <summary>Form definitions, flows and pages as the 审批管理 pages drive them.</summary>
static class Forms
{
    /// <summary>
    /// PageSize 0 here is what the flow-def listing at the end is queried with.
    /// </summary>
    public static PagingCriteria All => new() { PageSize = 0 };

    /// <summary>A bUnit context whose AntDesign size look-ups answer with empty boxes.</summary>
    public static BunitContext Bunit(this TestApp app)
    {
        var ctx = app.CreateBunit();
        // These two answers are set up front so layout and text-area look-ups made during
        // rendering get a value back.
        ctx.JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new());
        ctx.JSInterop.Setup<AntDesign.Internal.TextAreaInfo>(_ => true).SetResult(new());
        return ctx;
    }

    /// <summary>Renders a page with the dialog host beside it, as the layout does.</summary>
    public static IRenderedComponent<ContainerFragment> Host<T>(this BunitContext ctx, string name = null, object value = null) where T : IComponent
        => ctx.Render(b =>
        {
            // The dialog host takes sequence 0 and the page 1. The optional attribute takes 2 and
            // is added only when a name is given.
            b.OpenComponent<KDialogHost>(0); b.CloseComponent();
            b.OpenComponent<T>(1);
            if (name != null) b.AddAttribute(2, name, value);
            b.CloseComponent();
        });

    /// <summary>Finds and fires inside the renderer; a handler dropped by a late re-render is tried again.</summary>
    public static async Task Act(this IRenderedComponent<ContainerFragment> cut, Action action)
    {
        // Up to five failures with UnknownEventHandlerIdException are retried 100 ms apart. On the
        // sixth the filter i < 5 is false and the exception propagates. Any other exception
        // propagates at once.
        for (var i = 0; ; i++)
            try { await cut.InvokeAsync(action); return; }
            catch (UnknownEventHandlerIdException) when (i < 5) { await Task.Delay(100); }
    }
    public static async Task Type(this IRenderedComponent<ContainerFragment> cut, int index, string text)
    {
        // Input, change and blur are each fired through Act. The element is found again for every
        // step because the one before may have re-rendered the dialog.
        foreach (var step in new Action<IElement>[] { e => e.Input(text), e => e.Change(text), e => e.Blur() })
            await cut.Act(() => step(cut.FindAll(".ant-modal input.ant-input")[index]));
    }
    public static Task Press(this IRenderedComponent<ContainerFragment> cut, string scope, string text)
        => cut.Act(() => cut.FindAll(scope).First(e => e.TextContent.Trim() == text).Click());
    public static Task Link(this IRenderedComponent<ContainerFragment> cut, int row, string text)
        => cut.Act(() => cut.FindAll("tr.ant-table-row")[row].QuerySelectorAll("a").First(a => a.TextContent == text).Click());

    public static async Task<SysFormDef> DefAsync(this IApprovalService s, params string[] fields)
    {
        // Every field gets the same string as Id and Label. With no arguments the schema is an
        // empty field list.
        var def = new SysFormDef { Code = "Gift", Name = "礼品申领", Schema = FormFieldSchemaHelper.Serialize([.. fields.Select(f => new FormFieldSchema { Id = f, Label = f })]) };
        Assert.True((await s.SaveFormDefAsync(def)).IsValid);
        return def;
    }

    /// <summary>
    /// By default a node is an approval step whose approver is the user admin.
    /// </summary>
    public static SysFlowNode Node(string name, int order, string type = "Approval", string approverType = "User", string ids = "admin")
        => new() { NodeCode = name, NodeName = name, OrderNo = order, NodeType = type, ApproverType = approverType, ApproverIds = ids };

    /// <summary>Saves a flow for the form with the nodes; publishes it unless told not to.</summary>
    public static async Task<SysFlowDef> FlowAsync(this IApprovalService s, SysFormDef def, bool publish, params SysFlowNode[] nodes)
    {
        var flow = new SysFlowDef { Code = def.Code, Name = def.Name, FormDefId = def.Id };
        Assert.True((await s.SaveFlowDefAsync(flow)).IsValid);
        foreach (var node in nodes)
        {
            node.FlowDefId = flow.Id;
            Assert.True((await s.SaveFlowNodeAsync(node)).IsValid);
        }
        // When publish is false the short-circuit skips PublishFlowDefAsync, so the flow stays a
        // draft.
        Assert.True(!publish || (await s.PublishFlowDefAsync(flow.Id)).IsValid);
        return flow;
    }
}

public class FormDesignTests
{
    [Fact]
    public async Task FormDef_NewEditDisableDelete_ListTagsStatusAndPublishedFlow()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IApprovalService>();
        // A newly saved form def starts enabled and appears among the enabled ones.
        var def = await s.DefAsync();
        Assert.Equal(FormDefStatus.Enabled, (await s.GetFormDefAsync(def.Id)).Status);
        Assert.Contains(await s.GetEnabledFormDefsAsync(), f => f.Id == def.Id);

        def.Status = FormDefStatus.Disabled;
        def.Name = "礼品";
        Assert.True((await s.SaveFormDefAsync(def)).IsValid);
        Assert.DoesNotContain(await s.GetEnabledFormDefsAsync(), f => f.Id == def.Id);
        Assert.Equal("礼品", (await s.GetAllFormDefsAsync()).Single(f => f.Id == def.Id).Name);

        using (var ctx = app.Bunit())
        {
            var cut = ctx.Host<SysFormDefList>();
            // Twelve rows are expected once the Gift def is added to what install seeds.
            cut.WaitForAssertion(() => Assert.Equal(12, cut.FindAll("tr.ant-table-row").Count));
            // Whitespace is stripped so the status and flow tags in a row read as one string, such
            // as 停用未发布.
            var rows = cut.FindAll("tr.ant-table-row").Select(r => string.Concat(r.TextContent.Where(c => !char.IsWhiteSpace(c)))).ToList();
            Assert.Contains(rows, r => r.Contains("Gift") && r.Contains("停用未发布"));
            Assert.Contains(rows, r => r.Contains("费用报销") && r.Contains("启用已发布"));
        }

        Assert.False((await s.DeleteFormDefsAsync([])).IsValid);
        Assert.True((await s.DeleteFormDefsAsync([def])).IsValid);
        Assert.Null(await s.GetFormDefAsync(def.Id));
    }

    [Fact]
    public async Task Designer_AddsFieldsInTwoColumnSlots_RefusesDuplicateName_MovesDeletes_SavesSchema()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IApprovalService>();
        var def = await s.DefAsync();
        using var ctx = app.Bunit();
        var cut = ctx.Host<FormDesigner>(nameof(FormDesigner.FormDefId), def.Id);
        // Each call first waits for the previous dialog to close, then opens a new one and fills
        // field id and label. It sets Required only when asked and saves.
        async Task Add(string id, string label, bool required = false)
        {
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".ant-modal input.ant-input")));
            await cut.Press(".kui-toolbar button", "添加字段");
            cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".ant-modal input.ant-input")));
            await cut.Type(0, id);
            await cut.Type(1, label);
            if (required) await cut.Act(() => cut.Find(".ant-modal .ant-switch").Click());
            await cut.Press(".ant-modal button", "保存");
        }
        foreach (var f in new[] { "item", "qty", "reason", "tmp" })
            await Add(f, "标签" + f, f == "reason");
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll("tr.ant-table-row").Count));
        // The repeated id is refused, so the dialog stays open and must be closed by hand. The
        // table still has 4 rows.
        await Add("item", "重复");
        await cut.Press(".ant-modal button", "关闭");
        Assert.Equal(4, cut.FindAll("tr.ant-table-row").Count);

        // Row 3 is tmp, the last one added.
        await cut.Link(3, "删除");
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("tr.ant-table-row").Count));
        await cut.Link(2, "上移");
        // After reason moves up it sits in row 1, which now shows 是 for its required flag.
        cut.WaitForAssertion(() => Assert.Contains("是", cut.FindAll("tr.ant-table-row")[1].TextContent));
        // Moving the first row up changes nothing, as the saved order item, reason, qty shows.
        await cut.Link(0, "上移");
        await cut.Press(".kui-toolbar button", "保存设计");

        List<FormFieldSchema> fields = [];
        // The save runs asynchronously from the click, so the stored schema is read again until it
        // holds the three fields.
        cut.WaitForAssertion(() => Assert.Equal(3, (fields = FormFieldSchemaHelper.Parse(s.GetFormDefAsync(def.Id).Result.Schema)).Count));
        Assert.Equal(["item", "reason", "qty"], fields.Select(f => f.Id));
        Assert.Equal([1, 2, 3], fields.Select(f => f.Order));
        // Saved positions as (Row, Column): item (1, 1), reason (2, 1), qty (1, 2).
        Assert.Equal([(1, 1), (2, 1), (1, 2)], fields.Select(f => (f.Row, f.Column)));
        Assert.Equal(("标签reason", true), (fields[1].Label, fields[1].Required));
    }

    [Fact]
    public void Schema_ParsesBlankNullAndBrokenAsNoFields_OptionsReadValueEqualsLabel()
    {
        // Null, blank, an empty array, JSON null and malformed JSON all parse to an empty list,
        // not null and not an exception.
        Assert.All(new[] { null, " ", "[]", "null", "{broken" }, j => Assert.Empty(FormFieldSchemaHelper.Parse(j)));
        Assert.Equal("[]", FormFieldSchemaHelper.Serialize(null));
        Assert.Null(new FormFieldSchema { Options = " " }.GetOptionCodes());
        // Lines split on \r\n or \n, and blank lines are skipped. Each line splits at its first =,
        // with both sides trimmed. A line without = uses its text as both code and name, so "2 =
        // 女=F" gives code 2 and name 女=F.
        var codes = new FormFieldSchema { Options = "1=男\r\n\n  \n2 = 女=F\n其他" }.GetOptionCodes();
        Assert.Equal([("1", "男"), ("2", "女=F"), ("其他", "其他")], codes.Select(c => (c.Code, c.Name)));
    }

    [Fact]
    public async Task FlowDef_NodesNameTheirApprovers_PublishOnlyOnce_DeleteTakesTheNodes()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IApprovalService>();
        var db = new Database();
        var role = new SysRole { Name = "经理" };
        await db.SaveAsync(role);
        await db.SaveAsync(new SysOrganization { Code = "D01", Name = "销售部" });
        // The three nodes name approvers in three ways: the user admin, the saved role by id, and
        // the organization by its code D01.
        var flow = await s.FlowAsync(await s.DefAsync(), false,
            Forms.Node("部门审批", 2), Forms.Node("经理审批", 3, approverType: "Role", ids: role.Id), Forms.Node("销售审批", 4, approverType: "Dept", ids: "D01"));

        var nodes = await s.GetFlowNodesAsync(flow.Id);
        // Each node's approver ids resolve to display names according to its approver type.
        Assert.Equal(["管理员", "经理", "销售部"], nodes.OrderBy(n => n.OrderNo).Select(n => n.ApproverNames));
        Assert.Equal(FlowDefStatus.Draft, (await s.GetFlowDefAsync(flow.Id)).Status);
        Assert.Equal(flow.Id, (await s.GetFlowDefByFormDefAsync(flow.FormDefId)).Id);

        Assert.True((await s.PublishFlowDefAsync(flow.Id)).IsValid);
        Assert.Contains(await s.GetPublishedFlowDefsAsync(), f => f.Id == flow.Id);
        Assert.Contains("请勿重复发布", (await s.PublishFlowDefAsync(flow.Id)).Message);
        Assert.Contains("不存在", (await s.PublishFlowDefAsync("none")).Message);

        // A node with an empty Id is refused.
        Assert.False((await s.DeleteFlowNodeAsync(new SysFlowNode { Id = "" })).IsValid);
        // nodes[0] is whichever node GetFlowNodesAsync listed first. Either way two nodes remain.
        Assert.True((await s.DeleteFlowNodeAsync(nodes[0])).IsValid);
        Assert.Equal(2, (await s.QueryNodesAsync(new PagingCriteria { Query = [new QueryInfo("FlowDefId", flow.Id)] })).TotalCount);
        Assert.True((await s.DeleteFlowDefsAsync([flow])).IsValid);
        // Deleting the flow removes its remaining nodes too.
        Assert.Empty(await s.GetFlowNodesAsync(flow.Id));
        Assert.DoesNotContain((await s.QueryFlowDefsAsync(Forms.All)).PageData, f => f.Id == flow.Id);
    }
}
