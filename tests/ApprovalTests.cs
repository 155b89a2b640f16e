/*
 * Drives expense approval end to end through IApprovalService and IOAService. An expense is saved
 * and submitted, the current user's pending tasks are read back, and tasks are passed, returned,
 * transferred or deleted. Flow, task and expense states are then checked directly in the database.
 * Each test builds its own TestApp and may change the FlowDef_Expense nodes before submitting.
 * Every test acts as the app's default user, which the assertions show to be admin (管理员).
 */
using Known.Entities;
using Bunit;
using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Services;
using RenvaNo.Pages;
using RenvaNo.Services.OA;

namespace Tests;

public class ApprovalTests
{
    /// <summary>
    /// Each access builds a new Database, so every helper call works through its own instance.
    /// </summary>
    private static Database Db => new();

    /// <summary>
    /// Saves a 100-unit travel expense and then submits it, failing the test if submission is
    /// refused; later lookups take their Id from the returned object.
    /// </summary>
    private static async Task<ExpenseReimbursement> SubmitExpenseAsync(TestApp app)
    {
        var oa = app.Get<IOAService>();
        var info = new ExpenseReimbursement { ExpType = "差旅报销", Amount = 100 };
        await oa.SaveExpenseAsync(info);
        Assert.True((await oa.SubmitExpenseAsync(info)).IsValid);
        return info;
    }

    /// <summary>
    /// The current user's pending tasks with default paging; the tests use Assert.Single or
    /// Assert.Empty on it to count open work.
    /// </summary>
    private static async Task<List<SysFlowTask>> PendingAsync(TestApp app) => (await app.Get<IApprovalService>().GetMyPendingTasksAsync(new PagingCriteria())).PageData;

    /// <summary>
    /// Stores a bare user so that a node can name it by login name in ApproverIds.
    /// </summary>
    private static async Task<SysUser> AddUserAsync(string userName, string name)
    {
        var user = new SysUser { UserName = userName, Name = name };
        await Db.SaveAsync(user);
        return user;
    }

    [Fact]
    public async Task ApproveToEnd_FirstNodeByOrderNo_NextNodeByRole_ThenRequestPasses()
    {
        using var app = await TestApp.CreateAsync();
        // The loaded node, 部门审批 per the later assertion, moves to order 3 and is handed to a new
        // role, and a user-type node is added at order 2, so the first task must follow the lower
        // OrderNo.
        var node = await Db.QueryByIdAsync<SysFlowNode>("FlowDef_Expense_Approval1");
        node.OrderNo = 3;
        var role = new SysRole { Name = "经理" };
        await Db.SaveAsync(role);
        node.ApproverType = "Role";
        node.ApproverIds = role.Id;
        await Db.SaveAsync(node);
        await AddUserAsync("zhang", "张三");
        // ApproverIds holds login names, so zhang and admin each get a task on this node.
        await Db.SaveAsync(new SysFlowNode { FlowDefId = "FlowDef_Expense", NodeCode = "A0", NodeName = "经理审批", NodeType = "Approval", ApproverType = "User", ApproverIds = "zhang,admin", OrderNo = 2 });
        var admin = await Db.QueryAsync<SysUser>(u => u.UserName == "admin");
        // Admin joins the role, so the role-typed node at order 3 also lands with admin.
        await Db.SaveAsync(new SysUserRole { UserId = admin.Id, RoleId = role.Id });
        var svc = app.Get<IApprovalService>();
        var info = await SubmitExpenseAsync(app);

        // Order 2 runs first: admin's only pending task is on 经理审批.
        var first = Assert.Single(await PendingAsync(app));
        Assert.Equal("经理审批", first.NodeName);
        first.Comment = "同意";
        Assert.True((await svc.ApprovePassAsync(first)).IsValid);
        // A pass by one assignee closes the node for the other, so zhang's parallel task ends as
        // Cancelled instead of staying pending.
        var second = Assert.Single(await PendingAsync(app));
        Assert.Equal(("部门审批", "admin", "管理员"), (second.NodeName, second.AssigneeId, second.AssigneeName));
        Assert.Equal("Cancelled", (await Db.QueryAsync<SysFlowTask>(t => t.AssigneeId == "zhang")).Status);
        var flow = await svc.GetFlowByBizIdAsync(info.Id);
        // The flow stays Open, CurrStep moves to the role node and PrevStep records the passed
        // one, while the expense reads Verifing.
        Assert.Equal(("Open", "部门审批", "经理审批"), (flow.FlowStatus, flow.CurrStep, flow.PrevStep));
        Assert.Equal("Verifing", (await Db.QueryByIdAsync<ExpenseReimbursement>(info.Id)).BizStatus);

        second.Comment = "准予报销";
        Assert.True((await svc.ApprovePassAsync(second)).IsValid);
        // After the last node nothing is pending and the flow is Over/Pass. The pass comment
        // becomes the expense's VerifyNote, with admin as VerifyBy.
        Assert.Empty(await PendingAsync(app));
        flow = await svc.GetFlowByBizIdAsync(info.Id);
        Assert.Equal(("Over", "Pass"), (flow.FlowStatus, flow.BizStatus));
        var passed = Assert.Single((await app.Get<IOAService>().QueryExpensesAsync(new PagingCriteria())).PageData);
        Assert.Equal(("Pass", "admin", "准予报销"), (passed.BizStatus, passed.VerifyBy, passed.VerifyNote));
        // Admin's done list holds a single entry with Result Pass, although two nodes were passed.
        Assert.Equal("Pass", Assert.Single((await svc.GetMyDoneTasksAsync(new PagingCriteria())).PageData).Result);
        // Acting again on a finished task is refused with 任务已处理.
        Assert.Equal("任务已处理", (await svc.ApprovePassAsync(second)).Message);
        // On its 已审批 tab, matched by id suffix, the task center page must tag this request 已通过.
        using var ctx = app.CreateBunit();
        var page = ctx.Render<ApprovalTaskCenter>();
        page.Find("[id$='-tab-已审批']").Click();
        page.WaitForAssertion(() => Assert.Equal("已通过", page.Find(".ant-tabs-tabpane-active td .ant-tag").TextContent.Trim()));
    }

    [Fact]
    public async Task Return_SetsRequestFail_ApplicantEditsAndResubmits_MyFlowsListIt()
    {
        using var app = await TestApp.CreateAsync();
        var svc = app.Get<IApprovalService>();
        var oa = app.Get<IOAService>();
        var info = await SubmitExpenseAsync(app);
        var task = Assert.Single(await PendingAsync(app));

        // A return needs a reason: with no Comment the call fails with 退回必须填写理由.
        Assert.Equal("退回必须填写理由", (await svc.ApproveRejectAsync(task)).Message);
        task.Comment = "金额有误";
        Assert.True((await svc.ApproveRejectAsync(task)).IsValid);
        // A return sends the request back to the applicant. The expense becomes Fail with the
        // reason as VerifyNote, the flow's CurrStep becomes 退回修改 held by admin, and the task ends
        // Completed with Result Fail.
        var returned = await oa.GetExpenseAsync(info.Id);
        Assert.Equal(("Fail", "金额有误"), (returned.BizStatus, returned.VerifyNote));
        var flow = await svc.GetFlowByBizIdAsync(info.Id);
        Assert.Equal(("Fail", "退回修改", "admin"), (flow.BizStatus, flow.CurrStep, flow.CurrBy));
        var done = await Db.QueryByIdAsync<SysFlowTask>(task.Id);
        Assert.Equal(("Completed", "Fail"), (done.Status, done.Result));
        Assert.Empty(await PendingAsync(app));

        // Editing the amount to 80 and resubmitting puts the expense back to Verifing and opens a
        // pending task with a new Id. GetMyFlowTasksAsync still lists one flow with the old flow
        // Id, so the flow record is reused, not duplicated.
        returned.Amount = 80;
        Assert.True((await oa.SaveExpenseAsync(returned)).IsValid);
        Assert.True((await oa.SubmitExpenseAsync(returned)).IsValid);
        var resubmitted = await oa.GetExpenseAsync(info.Id);
        Assert.Equal((80m, "Verifing"), (resubmitted.Amount, resubmitted.BizStatus));
        Assert.NotEqual(task.Id, Assert.Single(await PendingAsync(app)).Id);
        var mine = Assert.Single((await svc.GetMyFlowTasksAsync(new PagingCriteria())).PageData);
        Assert.Equal((flow.Id, "Verifing"), (mine.Id, mine.BizStatus));
        // The process view then shows one step, the current 部门审批 with approver 管理员.
        var step = Assert.Single(await svc.GetFlowProcessAsync(flow.Id));
        Assert.Equal(("部门审批", "current", "管理员"), (step.StepName, step.Status, step.ApproverName));
    }

    [Fact]
    public async Task OnlyAssigneeMayAct_ReturnCancelsOtherAssignees_TransferHandsTaskOver()
    {
        using var app = await TestApp.CreateAsync();
        var svc = app.Get<IApprovalService>();
        await AddUserAsync("zhang", "张三");
        var node = await Db.QueryByIdAsync<SysFlowNode>("FlowDef_Expense_Approval1");
        // Two assignees share one node, and tasks come out in ApproverIds order, so tasks[0] is
        // zhang's.
        node.ApproverIds = "zhang,admin";
        await Db.SaveAsync(node);
        var info = await SubmitExpenseAsync(app);
        var flow = await svc.GetFlowByBizIdAsync(info.Id);
        var tasks = await Db.QueryListAsync<SysFlowTask>(t => t.FlowId == flow.Id);
        Assert.Equal(["zhang", "admin"], tasks.Select(t => t.AssigneeId));
        var zhangs = tasks[0];
        zhangs.Comment = "退回";
        // Admin acting on zhang's task is refused with 无权处理此任务, whether passing, returning or
        // transferring.
        Assert.Equal("无权处理此任务", (await svc.ApprovePassAsync(zhangs)).Message);
        Assert.Equal("无权处理此任务", (await svc.ApproveRejectAsync(zhangs)).Message);
        Assert.Equal("无权处理此任务", (await svc.TransferTaskAsync(new SysFlowTask { Id = zhangs.Id, TransferToId = "admin" })).Message);

        var mine = tasks[1];
        mine.Comment = "退回";
        // Admin's return cancels zhang's still-pending task on the same node.
        Assert.True((await svc.ApproveRejectAsync(mine)).IsValid);
        Assert.Equal("Cancelled", (await Db.QueryByIdAsync<SysFlowTask>(zhangs.Id)).Status);

        // The same node object is saved again with admin alone, so the next expense yields exactly
        // one task.
        node.ApproverIds = "admin";
        await Db.SaveAsync(node);
        var other = await SubmitExpenseAsync(app);
        var task = Assert.Single(await PendingAsync(app));
        // A transfer needs TransferToId; without it the message is 请选择转交人.
        Assert.Equal("请选择转交人", (await svc.TransferTaskAsync(new SysFlowTask { Id = task.Id })).Message);
        Assert.True((await svc.TransferTaskAsync(new SysFlowTask { Id = task.Id, TransferToId = "zhang", TransferToName = "张三" })).IsValid);
        // The transfer marks the original task Transferred and drops it from admin's pending list.
        // It creates a pending task for zhang on the same node and lists the original among
        // admin's done tasks.
        Assert.Empty(await PendingAsync(app));
        Assert.Equal("Transferred", (await Db.QueryByIdAsync<SysFlowTask>(task.Id)).Status);
        flow = await svc.GetFlowByBizIdAsync(other.Id);
        var handed = Assert.Single(await Db.QueryListAsync<SysFlowTask>(t => t.FlowId == flow.Id && t.Status == "Pending"));
        Assert.Equal(("zhang", "部门审批"), (handed.AssigneeId, handed.NodeName));
        Assert.Contains((await svc.GetMyDoneTasksAsync(new PagingCriteria())).PageData, t => t.Id == task.Id);
    }

    [Fact]
    public async Task DeleteDraft_RemovesDraftFlowAndItsRequest_RefusesSubmittedOne()
    {
        using var app = await TestApp.CreateAsync();
        var svc = app.Get<IApprovalService>();
        // The meeting is only saved, not submitted, yet GetMyFlowTasksAsync then lists two flows,
        // one per request.
        var draft = new MeetingRequest { MeetingTitle = "周会", StartTime = DateTime.Today.AddHours(9), EndTime = DateTime.Today.AddHours(10) };
        await app.Get<IOAService>().SaveMeetingAsync(draft);
        var submitted = await SubmitExpenseAsync(app);
        var flows = (await svc.GetMyFlowTasksAsync(new PagingCriteria())).PageData;
        Assert.Equal(2, flows.Count);

        // Only a draft may be deleted. The submitted expense's flow is refused with 仅草稿状态的表单可删除,
        // while deleting the meeting's flow also removes its MeetingRequest row.
        Assert.Equal("仅草稿状态的表单可删除", (await svc.DeleteDraftFlowAsync(flows.Single(f => f.BizId == submitted.Id))).Message);
        Assert.True((await svc.DeleteDraftFlowAsync(flows.Single(f => f.BizId == draft.Id))).IsValid);
        Assert.Null(await Db.QueryByIdAsync<MeetingRequest>(draft.Id));
        Assert.Equal(submitted.Id, Assert.Single((await svc.GetMyFlowTasksAsync(new PagingCriteria())).PageData).BizId);
    }
}
