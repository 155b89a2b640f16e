/*
 * Exercises the OA request workflow against a fresh database built by TestApp. Saving a request
 * leaves it in Draft with a SysFlow row. Submitting moves it to Verifing and opens a pending
 * approval task for the first flow node. Guard rules reject repeat submits, deletes during
 * approval, bad date ranges and missing, unpublished or approver-less flow setup. List pages, the
 * trip form and the dashboard are driven through bUnit, with KDialogHost hosting the dialogs and
 * messages the assertions read from markup. Each test creates its own TestApp, and services
 * resolved through Get act as admin.
 */
using AntDesign;
using Bunit;
using Known.Blazor;
using Known.Components;
using Known.WorkFlows;
using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Pages.OA;
using RenvaNo.Services;
using RenvaNo.Services.OA;

namespace Tests;

public class OARequestTests
{
    /// <summary>
    /// A bUnit context whose AntDesign TextArea size calls get answers.
    /// </summary>
    internal static BunitContext Ui(TestApp app)
    {
        var ctx = app.CreateBunit();
        // Every DomRect script call made by AntDesign gets an empty rect, on top of the loose mode
        // and TextAreaInfo answer that CreateBunit already sets.
        ctx.JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new AntDesign.JsInterop.DomRect());
        ctx.JSInterop.Setup<AntDesign.Internal.TextAreaInfo>(_ => true).SetResult(new AntDesign.Internal.TextAreaInfo());
        return ctx;
    }

    [Fact]
    public async Task Expense_SaveDraft_Submit_BecomesVerifing_WithTaskForFirstApprover()
    {
        using var app = await TestApp.CreateAsync();
        var oa = app.Get<IOAService>();
        // Only the type and amount are set; number, applicant and status are left for the service
        // to fill in.
        var info = new ExpenseReimbursement { ExpType = "差旅报销", Amount = 100 };
        Assert.True((await oa.SaveExpenseAsync(info)).IsValid);
        var saved = await oa.GetExpenseAsync(info.Id);
        // Saving as admin stamps the applicant from the current user and leaves the request in
        // Draft.
        Assert.Equal(("Draft", "admin", "管理员"), (saved.BizStatus, saved.ApplyBy, saved.ApplyName));
        Assert.StartsWith("BX", saved.ExpNo);
        // The flow row keyed by the request's Id already exists after a plain save, in Draft.
        Assert.Equal("Draft", (await new Database().QueryAsync<SysFlow>(f => f.BizId == info.Id)).BizStatus);

        Assert.True((await oa.SubmitExpenseAsync(saved)).IsValid);
        saved = await oa.GetExpenseAsync(info.Id);
        // After submit the request points at the first flow step and its approver, which resolves
        // to admin here.
        Assert.Equal(("Verifing", "部门审批", "admin"), (saved.BizStatus, saved.CurrStep, saved.CurrBy));
        var flow = await new Database().QueryAsync<SysFlow>(f => f.BizId == info.Id);
        Assert.Equal(("Expense", "Verifing", "/oa/expense"), (flow.FlowCode, flow.BizStatus, flow.BizUrl));
        // GetMyPendingTasksAsync lists the current user's tasks, so admin sees exactly the one
        // task the submit created.
        var task = Assert.Single((await app.Get<IApprovalService>().GetMyPendingTasksAsync(new PagingCriteria())).PageData);
        Assert.Equal((flow.Id, "FlowDef_Expense_Approval1", "admin", "管理员"), (task.FlowId, task.NodeId, task.AssigneeId, task.AssigneeName));
        // A request that is no longer Draft is refused on a second submit, and no second task
        // appears, as the next assertion checks.
        Assert.Equal("只有草稿或退回状态的单据才能提交", (await oa.SubmitExpenseAsync(saved)).Message);
        Assert.Single((await app.Get<IApprovalService>().GetMyPendingTasksAsync(new PagingCriteria())).PageData);

        var direct = new ExpenseReimbursement { ExpType = "差旅报销", Amount = 50 }; // submitted without a save
        // Submit works on a request that was never saved and assigns its number onto the object
        // passed in, which the expected BizName then uses after the form name and applicant.
        Assert.True((await oa.SubmitExpenseAsync(direct)).IsValid);
        Assert.Equal($"报销申请-管理员({direct.ExpNo})", (await new Database().QueryAsync<SysFlow>(f => f.BizId == direct.Id)).BizName);
    }

    [Fact]
    public async Task Service_RefusesDeleteWhileVerifing_InvalidOrUnconfiguredSubmit()
    {
        using var app = await TestApp.CreateAsync();
        var oa = app.Get<IOAService>();
        var db = new Database();
        var leave = new LeaveRequest { LeaveType = "事假", StartDate = DateTime.Today, EndDate = DateTime.Today, Days = 1, Reason = "事" };
        await oa.SaveLeaveRequestAsync(leave);
        await oa.SubmitLeaveRequestAsync(leave);
        // Delete is refused while the request is under approval, and the row is still in the
        // database afterwards.
        Assert.Contains("正在审批中", (await oa.DeleteLeaveRequestsAsync([leave])).Message);
        Assert.NotNull(await db.QueryByIdAsync<LeaveRequest>(leave.Id));
        // An empty list is not accepted by delete.
        Assert.False((await oa.DeleteLeaveRequestsAsync([])).IsValid);

        // StartDate lies two days after EndDate, so submit must reject the range.
        var trip = new BusinessTripRequest { TripNo = "CC1", Destination = "上海", StartDate = DateTime.Today.AddDays(2), EndDate = DateTime.Today, Days = 1 };
        await oa.SaveTripAsync(trip);
        Assert.Equal("开始日期不能大于结束日期", (await oa.SubmitTripAsync(trip)).Message);
        // A rejected submit leaves the request in Draft.
        Assert.Equal("Draft", (await oa.GetTripAsync(trip.Id)).BizStatus);

        var flowDef = await db.QueryByIdAsync<SysFlowDef>("FlowDef_BusinessTrip");
        // A flow definition set back to Draft counts as unpublished, so the next submit fails on
        // configuration even though its dates are now valid.
        flowDef.Status = "Draft";
        await db.SaveAsync(flowDef);
        trip.EndDate = trip.StartDate;
        Assert.Contains("流程未配置或未发布", (await oa.SubmitTripAsync(trip)).Message);
        var vehicleNode = await db.QueryByIdAsync<SysFlowNode>("FlowDef_VehicleUsage_Approval1");
        (vehicleNode.ApproverType, vehicleNode.ApproverIds) = ("Role", "无人角色");
        await db.SaveAsync(vehicleNode);
        var vehicle = new VehicleUsageRequest { Destination = "机场", UseDate = DateTime.Today };
        await oa.SaveVehicleAsync(vehicle);
        Assert.Contains("没有审批人", (await oa.SubmitVehicleAsync(vehicle)).Message);
        Assert.Equal("Draft", (await oa.GetVehicleAsync(vehicle.Id)).BizStatus);
        // With the seal flow's first node deleted, submit reports that the flow has no approval
        // node.
        await db.DeleteAsync<SysFlowNode>("FlowDef_SealUsage_Approval1");
        var seal = new SealUsageRequest { SealType = "公章", FileName = "合同" };
        await oa.SaveSealAsync(seal);
        Assert.Equal("流程未配置审批节点", (await oa.SubmitSealAsync(seal)).Message);

        // The seal request never reached approval, so deleting it is allowed.
        Assert.True((await oa.DeleteSealsAsync([seal])).IsValid);
        Assert.Null(await db.QueryByIdAsync<SealUsageRequest>(seal.Id));
        Assert.Null(await db.QueryAsync<SysFlow>(f => f.BizId == seal.Id)); // the draft flow goes with its request
    }

    [Fact]
    public async Task ListPage_RefusesEditAndSubmitOutsideDraftOrFail_AndDeleteWhileVerifing()
    {
        using var app = await TestApp.CreateAsync();
        var row = new ContractSigningRequest { ContractName = "服务", PartyA = "甲", PartyB = "乙", ContractAmount = 1 };
        await app.Get<IOAService>().SaveContractAsync(row);
        await new Database().DeleteAsync<SysFlow>(f => f.BizId == row.Id); // a request with no flow yet
        using var ctx = Ui(app);
        var cut = ctx.Render(b =>
        {
            // AntContainer and KDialogHost are rendered beside the list so that messages and
            // confirm dialogs appear in cut.Markup.
            b.OpenComponent<AntContainer>(0); b.CloseComponent();
            b.OpenComponent<KDialogHost>(1); b.CloseComponent();
            b.OpenComponent<ContractList>(2); b.CloseComponent();
        });
        // A Draft row offers these four actions in this order; the wait lets the list finish
        // loading.
        cut.WaitForAssertion(() => Assert.Equal(["编辑", "删除", "提交", "查看"], cut.FindAll(".ant-table-tbody tr a").Select(a => a.TextContent.Trim())));
        var page = cut.FindComponent<ContractList>().Instance;
        // Only the in-memory row changes while the stored row stays Draft, yet all three actions
        // refuse, so the page decides from the BizStatus of the object it is handed.
        row.BizStatus = "Verifing";
        await cut.InvokeAsync(() => page.Edit(row));
        await cut.InvokeAsync(() => page.Submit(row));
        await cut.InvokeAsync(() => page.Delete(row));
        cut.WaitForAssertion(() => Assert.Contains("审批中的单据不能删除", cut.Markup));
        Assert.Contains("只有草稿或退回状态的单据才能编辑", cut.Markup);
        Assert.Contains("只有草稿或退回状态的单据才能提交", cut.Markup);
        // None of the refused actions got as far as a confirm prompt.
        Assert.DoesNotContain("确定要", cut.Markup);

        // Fail is accepted like a returned request: submit now reaches the confirm prompt and edit
        // opens the form.
        row.BizStatus = "Fail";
        await cut.InvokeAsync(() => page.Submit(row));
        cut.WaitForAssertion(() => Assert.Contains("确定要提交审批吗？", cut.Markup));
        await cut.InvokeAsync(() => page.Edit(row));
        cut.WaitForAssertion(() => Assert.Contains("编辑合同签订", cut.Markup));
        Assert.Contains("新建表单，暂无流程信息", cut.Markup); // the form of a request with no flow settles
    }

    [Fact]
    public async Task TripForm_New_FillsNumberAndApplicant_AndWorksOutDaysFromDates()
    {
        using var app = await TestApp.CreateAsync();
        using var ctx = Ui(app);
        var cut = ctx.Render(b =>
        {
            b.OpenComponent<KDialogHost>(0); b.CloseComponent();
            b.OpenComponent<BusinessTripList>(1); b.CloseComponent();
        });
        // New opens the create form in a dialog; its model is reached through the BaseForm
        // component.
        await cut.InvokeAsync(cut.FindComponent<BusinessTripList>().Instance.New);
        var form = cut.FindComponent<BaseForm<BusinessTripRequest>>().Instance;
        // The trip number with its CC prefix is filled in once the new form has loaded, hence the
        // wait.
        cut.WaitForAssertion(() => Assert.StartsWith("CC", form.Model.Data.TripNo));
        Assert.Equal(("admin", "管理员"), (form.Model.Data.ApplyBy, form.Model.Data.ApplyName));

        form.Model.Data.StartDate = new DateTime(2025, 5, 1);
        form.Model.OnFieldChanged(nameof(BusinessTripRequest.StartDate));
        // Days stays null while only one of the two dates is set.
        Assert.Null(form.Model.Data.Days);
        form.Model.Data.EndDate = new DateTime(2025, 5, 3);
        form.Model.OnFieldChanged(nameof(BusinessTripRequest.EndDate));
        // With both dates set, Days is the inclusive day count: the 1st to the 3rd gives 3.
        Assert.Equal(3, form.Model.Data.Days);
    }

    [Fact]
    public async Task Dashboard_CardsFollowEnabledFormDefs_CardOpensNewForm_DisabledFormHidesMenu()
    {
        using var app = await TestApp.CreateAsync();
        var db = new Database();
        var meeting = await db.QueryByIdAsync<SysFormDef>("FormDef_Meeting");
        // A disabled built-in form definition must lose its dashboard card.
        meeting.Status = "Disabled";
        await db.SaveAsync(meeting);
        // An enabled custom form definition with a published flow definition must gain a card.
        var custom = new SysFormDef { Code = "Gift", Name = "礼品申领", Status = "Enabled" };
        await db.SaveAsync(custom);
        await db.SaveAsync(new SysFlowDef { Code = "Gift", Name = "礼品申领", FormDefId = custom.Id, Status = "Published" });

        using var ctx = Ui(app);
        var cut = ctx.Render(b =>
        {
            b.OpenComponent<KDialogHost>(0); b.CloseComponent();
            b.OpenComponent<OADashboard>(1); b.CloseComponent();
        });
        cut.WaitForAssertion(() => Assert.Equal(10, cut.FindAll(".oa-card").Count));
        var names = cut.FindAll(".oa-card-name").Select(e => e.TextContent).ToList();
        Assert.DoesNotContain("会议申请", names);
        Assert.Contains("礼品申领", names);

        // Clicking a card opens that form's new-record dialog directly, without going through its
        // list page.
        cut.FindAll(".oa-card").First(e => e.TextContent.Contains("出差申请")).Click();
        var form = cut.FindComponent<BaseForm<BusinessTripRequest>>().Instance;
        Assert.True(form.Model.IsNew);
        cut.WaitForAssertion(() => Assert.StartsWith("CC", form.Model.Data.TripNo));
        // The dialog also shows the flow's steps once they load.
        cut.WaitForAssertion(() => Assert.Contains("部门审批", cut.Markup));

        // OnAdmin filters the user's menus against the form definitions: the meeting menu goes
        // with its disabled form and the trip menu stays.
        var info = new AdminInfo { UserMenus = [new MenuInfo { Url = "/oa/meeting" }, new MenuInfo { Url = "/oa/trip" }] };
        await CoreConfig.OnAdmin(db, info);
        Assert.Equal("/oa/trip", Assert.Single(info.UserMenus).Url);
    }
}
