/*
 * Runs user-designed forms through approval. A form definition and a published flow are set up
 * through IApprovalService helpers, data is entered on DynamicFormList or DynamicFormView rendered
 * with bUnit, and the resulting tasks are passed or rejected through the service. Status is then
 * checked both on the SysFormData row (Draft, Approving, Rejected, Passed) and on its flow
 * (Verifing, Fail, Pass). Other tests cover node order, submit preconditions, approver lookup for
 * role, user and department nodes, and which forms the data list offers.
 */
using Bunit;
using Known.Components;
using Known.Entities;
using RenvaNo.Entities;
using RenvaNo.Pages.OA;
using RenvaNo.Services;

namespace Tests;

public class DynamicFormTests
{
    /// <summary>
    /// Returns the current user's single pending task, or null when there is none. More than one
    /// throws, so each test keeps at most one task open.
    /// </summary>
    static async Task<SysFlowTask> PendingAsync(IApprovalService s)
        => (await s.GetMyPendingTasksAsync(Forms.All)).PageData.SingleOrDefault();

    [Fact]
    public async Task DynamicPage_NewFormSubmits_BothNodesApprove_ToPassed()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IApprovalService>();
        // Fields item and qty become the two modal inputs and the keys of the stored JSON.
        var def = await s.DefAsync("item", "qty");
        await s.FlowAsync(def, true, Forms.Node("部门审批", 1), Forms.Node("经理审批", 2));
        using var ctx = app.Bunit();
        var cut = ctx.Host<DynamicFormList>(nameof(DynamicFormList.FormDefId), def.Id);
        // New opens the modal. Typing into it and submitting must leave the list row showing 审批中.
        await cut.Press(".kui-toolbar button", "新增");
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".ant-modal input.ant-input").Count));
        await cut.Type(0, "保温杯");
        await cut.Type(1, "2");
        await cut.Press(".ant-modal button", "提交审批");
        cut.WaitForAssertion(() => Assert.Contains("审批中", cut.Find("tr.ant-table-row").TextContent));

        // Both nodes go to admin in order. Each pass is made with a task holding only Id and
        // Comment, so the service finds the task by its Id.
        foreach (var step in new[] { "部门审批", "经理审批" })
        {
            var task = await PendingAsync(s);
            Assert.Equal((step, "admin", "管理员"), (task.NodeName, task.AssigneeId, task.AssigneeName));
            // GetFormTaskInfoAsync ties the task back to its form definition.
            Assert.Equal(def.Id, (await s.GetFormTaskInfoAsync(task.Id)).FormDefId);
            Assert.True((await s.ApprovePassAsync(new SysFlowTask { Id = task.Id, Comment = "同意" })).IsValid);
        }
        Assert.Null(await PendingAsync(s));
        var data = Assert.Single((await s.QueryFormDataByFormDefAsync(def.Id, Forms.All)).PageData);
        Assert.Equal(("Passed", "admin"), (data.Status, data.ApplyById));
        // Values are stored as JSON strings exactly as typed, qty included.
        Assert.Equal(new Dictionary<string, string> { ["item"] = "保温杯", ["qty"] = "2" }, System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(data.Data));
        var flow = await s.GetFlowByBizIdAsync(data.Id);
        Assert.Equal(("Over", "Pass", "admin"), (flow.FlowStatus, flow.BizStatus, flow.VerifyBy));
    }

    [Fact]
    public async Task RequiredCheckList_EmptySelectionIsRefused_EntryPageReturnsToItsDecodedAddress()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IApprovalService>();
        // A required CheckList whose options are separated by a newline.
        var def = new SysFormDef { Code = "Gift", Name = "礼品申领", Schema = FormFieldSchemaHelper.Serialize([new FormFieldSchema { Id = "color", Label = "颜色", Type = "CheckList", Required = true, Options = "红\n蓝" }]) };
        await s.SaveFormDefAsync(def);
        await s.FlowAsync(def, true, Forms.Node("部门审批", 1));
        using var ctx = app.Bunit();
        // AntContainer and KDialogHost are rendered beside the list so the modal has a host to
        // open in.
        var cut = ctx.Render(b =>
        {
            b.OpenComponent<AntDesign.AntContainer>(0); b.CloseComponent();
            b.OpenComponent<KDialogHost>(1); b.CloseComponent();
            b.OpenComponent<DynamicFormList>(2); b.AddAttribute(3, nameof(DynamicFormList.FormDefId), def.Id); b.CloseComponent();
        });
        await cut.Press(".kui-toolbar button", "新增");
        var group = cut.WaitForComponent<AntCheckboxGroup>();
        await cut.InvokeAsync(() => group.Instance.SetField("color", Array.Empty<string>())); // ticked, then unticked
        await cut.Press(".ant-modal button", "提交审批");
        // An empty selection counts as unfilled: submit is refused with a message naming the
        // label, and no task is created.
        cut.WaitForAssertion(() => Assert.Contains("请填写字段：颜色", cut.Markup));
        Assert.Null(await PendingAsync(s));

        var nav = ctx.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>();
        // The entry page reads returnUrl from the address and, after the submit, navigates to the
        // decoded /oa/formdata.
        nav.NavigateTo($"/approval/formentry/{def.Id}?returnUrl=%2Foa%2Fformdata");
        var entry = ctx.Render<RenvaNo.Pages.DynamicFormView>(p => p.Add(v => v.FormDefId, def.Id));
        group = entry.WaitForComponent<AntCheckboxGroup>();
        await entry.InvokeAsync(() => group.Instance.SetField("color", new[] { "红" }));
        await entry.InvokeAsync(() => entry.FindAll("button").First(b => b.TextContent.Trim() == "提交审批").Click());
        entry.WaitForAssertion(() => Assert.Equal("http://localhost/oa/formdata", nav.Uri));
        // The accepted entry starts the flow at its only node.
        Assert.Equal("部门审批", (await PendingAsync(s)).NodeName);
    }

    [Fact]
    public async Task Submit_NeedsPublishedFlowWithApprovalNode_StartsAtLowestOrder_RejectAndResubmit()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IApprovalService>();
        var def = await s.DefAsync("item");
        var data = new SysFormData { FormDefId = def.Id, FormNo = "FM1", Data = "{}" };
        // Without a published flow the submit fails and the data stays Draft. A flow whose only
        // node is a Start node fails with 流程未配置审批节点.
        Assert.Contains("未找到已发布的流程定义", (await s.SubmitFormDataAsync(data)).Message);
        Assert.Equal("Draft", (await s.GetFormDataAsync(data.Id)).Status);
        var flow = await s.FlowAsync(def, true, Forms.Node("开始", 1, "Start"));
        Assert.Contains("流程未配置审批节点", (await s.SubmitFormDataAsync(data)).Message);

        // Nodes are saved out of order, 3 then 2, so the first task shows that the lowest OrderNo
        // starts, not the insertion order.
        foreach (var node in new[] { Forms.Node("经理审批", 3), Forms.Node("部门审批", 2) })
        {
            node.FlowDefId = flow.Id;
            await s.SaveFlowNodeAsync(node);
        }
        Assert.True((await s.SubmitFormDataAsync(data)).IsValid);
        var task = await PendingAsync(s);
        Assert.Equal("部门审批", task.NodeName);
        // Data under approval cannot be deleted.
        Assert.Contains("不能删除", (await s.DeleteFormDataAsync(await s.GetFormDataAsync(data.Id))).Message);

        // A reject needs a reason. With one, the task closes, the data becomes Rejected and the
        // flow Fail, and the old task can no longer be passed.
        Assert.Contains("理由", (await s.ApproveRejectAsync(new SysFlowTask { Id = task.Id })).Message);
        Assert.True((await s.ApproveRejectAsync(new SysFlowTask { Id = task.Id, Comment = "数量过多" })).IsValid);
        Assert.Null(await PendingAsync(s));
        data = await s.GetFormDataAsync(data.Id);
        Assert.Equal(("Rejected", "Fail"), (data.Status, (await s.GetFlowByBizIdAsync(data.Id)).BizStatus));
        Assert.Contains("任务已处理", (await s.ApprovePassAsync(new SysFlowTask { Id = task.Id })).Message);

        // Resubmitting rejected data keeps the same FlowId and restarts at 部门审批, with the data
        // Approving and the flow Verifing.
        Assert.True((await s.SubmitFormDataAsync(data)).IsValid);
        var again = await PendingAsync(s);
        Assert.Equal(("部门审批", data.FlowId), (again.NodeName, again.FlowId));
        Assert.Equal(("Approving", "Verifing"), ((await s.GetFormDataAsync(data.Id)).Status, (await s.GetFlowByBizIdAsync(data.Id)).BizStatus));
    }

    [Fact]
    public async Task Assignees_RoleNodeReachesItsMembers_UserNodeTakesIdOrLoginName_DeptNodeItsStaff()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IApprovalService>();
        var db = new Database();
        var admin = await db.QueryAsync<SysUser>(u => u.UserName == "admin");
        var role = new SysRole { Name = "经理" };
        await db.SaveAsync(role);
        // Admin gets the 经理 role and joins department D1 through OrgNo = dept.Id. The role node
        // named by role name, the user node named by user Id and the dept node named by org Code
        // therefore all resolve to admin.
        await db.SaveAsync(new SysUserRole { UserId = admin.Id, RoleId = role.Id });
        var dept = new SysOrganization { Code = "D1", Name = "研发部" };
        await db.SaveAsync(dept);
        admin.OrgNo = dept.Id;
        await db.SaveAsync(admin);
        var def = await s.DefAsync("item");
        await s.FlowAsync(def, true, Forms.Node("角色", 1, approverType: "Role", ids: "经理"), Forms.Node("用户", 2, ids: admin.Id), Forms.Node("部门", 3, approverType: "Dept", ids: "D1"));
        Assert.True((await s.SubmitFormDataAsync(new SysFormData { FormDefId = def.Id })).IsValid);

        foreach (var step in new[] { "角色", "用户", "部门" })
        {
            var task = await PendingAsync(s);
            Assert.Equal((step, "admin", "管理员"), (task.NodeName, task.AssigneeId, task.AssigneeName));
            Assert.True((await s.ApprovePassAsync(task)).IsValid);
        }
        // After the third pass the data is Passed.
        Assert.Equal("Passed", Assert.Single((await s.QueryFormDataListAsync(Forms.All)).PageData).Status);
    }

    [Fact]
    public async Task FormDataPage_OffersEnabledDesignedForms_ListsOnlyTheChosenFormsRows()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IApprovalService>();
        var def = await s.DefAsync("item");
        // A disabled definition with data of its own must be neither offered nor listed.
        var off = new SysFormDef { Code = "Off", Name = "停用表单", Status = FormDefStatus.Disabled };
        await s.SaveFormDefAsync(off);
        foreach (var (id, title) in new[] { (def.Id, "一"), (def.Id, "二"), (off.Id, "三") })
            Assert.True((await s.SaveFormDataAsync(new SysFormData { FormDefId = id, Title = title })).IsValid);
        using var ctx = app.Bunit();
        var cut = ctx.Host<SysFormDataList>();
        var select = cut.WaitForComponent<AntSelectCode>();
        // The selector offers one option, the enabled form. Choosing it lists that form's two
        // rows, both 草稿, and never 三.
        var option = Assert.Single(select.Instance.DataSource);
        await cut.InvokeAsync(() => select.Instance.OnSelectedItemChanged.InvokeAsync(option));
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tr.ant-table-row").Count));
        Assert.All(cut.FindAll("tr.ant-table-row"), r => Assert.Contains("草稿", r.TextContent));
        Assert.DoesNotContain("三", cut.Find(".ant-table-tbody").TextContent);
    }
}
