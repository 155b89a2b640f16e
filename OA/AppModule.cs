/*
 * Registers the OA module at service setup by adding its menus, style sheets and scripts to global
 * configuration, then wiring three callbacks into shared static hooks. The update and delete
 * callbacks map a flow's business URL to one of ten entity types and write through to that
 * entity's row. The admin callback removes menus for disabled form definitions. Nothing is
 * registered until AddOA runs, and the callbacks run later, whenever BizStatusBridge or
 * CoreConfig.OnAdmin is invoked.
 */
using Known.Blazor;
using Known.Components;
using Known.Data;
using Known.Extensions;
using Known.WorkFlows;
using Microsoft.Extensions.DependencyInjection;
using OA.Entities;
using OA.Services;

namespace OA;

public static class AppModule
{
    public static void AddOA(this IServiceCollection services)
    {
        // Registers this assembly with Config as an online module before any menus or assets are
        // added.
        Config.AddModule(typeof(AppModule).Assembly, isOnline: true);
        // The top-level "Topoa" entry is only added when the app uses a top menu, yet the two
        // items below name "Topoa" as their parent either way. Their codes match OAConstant.SPGL
        // and OAConstant.OABG.
        if (Config.App.IsTopMenu)
            Config.Modules.AddItem("0", "Topoa", "OA", "block", 4);
        Config.Modules.AddItem("Topoa", "SPGL", "审批管理", "appstore", 1);
        Config.Modules.AddItem("Topoa", "OABG", "OA表格", "appstore", 2);
        // Paths under _content/OA/ refer to static web assets shipped with this assembly. The
        // scripts below are added with an empty second argument.
        KStyleSheet.AddStyle("_content/OA/css/web.css");
        KStyleSheet.AddStyle("_content/OA/css/screen.css");
        KStyleSheet.AddStyle("_content/OA/css/flow.css");
        KScript.AddScript("_content/OA/js/china.js", "");
        KScript.AddScript("_content/OA/js/area_echarts.js", "");
        KScript.AddScript("_content/OA/js/js.js", "");
        KScript.AddScript("_content/OA/js/ant-fix.js", "");

        // 注册流程状态回写桥接 —— 让OA流程引擎可以更新业务实体状态
        BizStatusBridge.RegisterUpdateHandler(async (db, flow, bizStatus, verifyBy, verifyTime, verifyNote) =>
        {
            // Dispatches on the flow's BizUrl. Any URL not listed here falls through the switch
            // and nothing is saved.
            switch (flow.BizUrl)
            {
                case "/oa/expense":
                    // Loads the entity by the flow's BizId. A missing row is skipped without
                    // saving or throwing.
                    var expense = await db.QueryByIdAsync<ExpenseReimbursement>(flow.BizId);
                    if (expense != null)
                    {
                        // Copies the four approval values onto the entity before saving. Every
                        // case below repeats this load, set, save and field-update sequence for
                        // its own type.
                        expense.BizStatus = bizStatus; expense.VerifyBy = verifyBy; expense.VerifyTime = verifyTime; expense.VerifyNote = verifyNote;
                        await db.SaveAsync(expense);
                        // Called after SaveAsync with the same db and entity, so it works on the
                        // already-saved status and verify values.
                        await OAService.UpdateFlowFieldsAsync<ExpenseReimbursement>(db, expense);
                    }
                    break;
                case "/oa/trip":
                    var trip = await db.QueryByIdAsync<BusinessTripRequest>(flow.BizId);
                    if (trip != null)
                    {
                        trip.BizStatus = bizStatus; trip.VerifyBy = verifyBy; trip.VerifyTime = verifyTime; trip.VerifyNote = verifyNote;
                        await db.SaveAsync(trip);
                        await OAService.UpdateFlowFieldsAsync<BusinessTripRequest>(db, trip);
                    }
                    break;
                case "/oa/vehicle":
                    var vehicle = await db.QueryByIdAsync<VehicleUsageRequest>(flow.BizId);
                    if (vehicle != null)
                    {
                        vehicle.BizStatus = bizStatus; vehicle.VerifyBy = verifyBy; vehicle.VerifyTime = verifyTime; vehicle.VerifyNote = verifyNote;
                        await db.SaveAsync(vehicle);
                        await OAService.UpdateFlowFieldsAsync<VehicleUsageRequest>(db, vehicle);
                    }
                    break;
                case "/oa/seal":
                    var seal = await db.QueryByIdAsync<SealUsageRequest>(flow.BizId);
                    if (seal != null)
                    {
                        seal.BizStatus = bizStatus; seal.VerifyBy = verifyBy; seal.VerifyTime = verifyTime; seal.VerifyNote = verifyNote;
                        await db.SaveAsync(seal);
                        await OAService.UpdateFlowFieldsAsync<SealUsageRequest>(db, seal);
                    }
                    break;
                case "/oa/overtime":
                    var overtime = await db.QueryByIdAsync<OvertimeRequest>(flow.BizId);
                    if (overtime != null)
                    {
                        overtime.BizStatus = bizStatus; overtime.VerifyBy = verifyBy; overtime.VerifyTime = verifyTime; overtime.VerifyNote = verifyNote;
                        await db.SaveAsync(overtime);
                        await OAService.UpdateFlowFieldsAsync<OvertimeRequest>(db, overtime);
                    }
                    break;
                case "/oa/contract":
                    var contract = await db.QueryByIdAsync<ContractSigningRequest>(flow.BizId);
                    if (contract != null)
                    {
                        contract.BizStatus = bizStatus; contract.VerifyBy = verifyBy; contract.VerifyTime = verifyTime; contract.VerifyNote = verifyNote;
                        await db.SaveAsync(contract);
                        await OAService.UpdateFlowFieldsAsync<ContractSigningRequest>(db, contract);
                    }
                    break;
                case "/oa/purchase":
                    var purchase = await db.QueryByIdAsync<PurchaseRequest>(flow.BizId);
                    if (purchase != null)
                    {
                        purchase.BizStatus = bizStatus; purchase.VerifyBy = verifyBy; purchase.VerifyTime = verifyTime; purchase.VerifyNote = verifyNote;
                        await db.SaveAsync(purchase);
                        await OAService.UpdateFlowFieldsAsync<PurchaseRequest>(db, purchase);
                    }
                    break;
                case "/oa/recruitment":
                    var recruitment = await db.QueryByIdAsync<RecruitmentRequest>(flow.BizId);
                    if (recruitment != null)
                    {
                        recruitment.BizStatus = bizStatus; recruitment.VerifyBy = verifyBy; recruitment.VerifyTime = verifyTime; recruitment.VerifyNote = verifyNote;
                        await db.SaveAsync(recruitment);
                        await OAService.UpdateFlowFieldsAsync<RecruitmentRequest>(db, recruitment);
                    }
                    break;
                case "/oa/meeting":
                    var meeting = await db.QueryByIdAsync<MeetingRequest>(flow.BizId);
                    if (meeting != null)
                    {
                        meeting.BizStatus = bizStatus; meeting.VerifyBy = verifyBy; meeting.VerifyTime = verifyTime; meeting.VerifyNote = verifyNote;
                        await db.SaveAsync(meeting);
                        await OAService.UpdateFlowFieldsAsync<MeetingRequest>(db, meeting);
                    }
                    break;
                case "/oa/leave":
                    var leave = await db.QueryByIdAsync<LeaveRequest>(flow.BizId);
                    if (leave != null)
                    {
                        leave.BizStatus = bizStatus; leave.VerifyBy = verifyBy; leave.VerifyTime = verifyTime; leave.VerifyNote = verifyNote;
                        await db.SaveAsync(leave);
                        await OAService.UpdateFlowFieldsAsync<LeaveRequest>(db, leave);
                    }
                    break;
            }
        });

        // 按已停用的表单定义隐藏对应菜单
        var existingOnAdmin = CoreConfig.OnAdmin;
        // The handler set before this one is captured in existingOnAdmin so it is not discarded.
        // Reading CoreConfig.OnAdmin inside the lambda instead would make this handler call itself
        // recursively.
        CoreConfig.OnAdmin = async (Database db, AdminInfo info) =>
        {
            // The previous handler runs first, so any menus it adds are also subject to the
            // removal below.
            if (existingOnAdmin != null) await existingOnAdmin(db, info);
            // Status is matched exactly against "Disabled", so forms with any other status keep
            // their menus.
            var forms = await db.QueryListAsync<SysFormDef>(f => f.Status == "Disabled");
            // Blank PageUrl values are dropped and the set removes duplicates. Example: two
            // disabled forms with PageUrl "/oa/trip" plus one with an empty PageUrl yield a set
            // holding only "/oa/trip".
            HashSet<string> disabledUrls = [.. forms.Where(d => !string.IsNullOrWhiteSpace(d.PageUrl)).Select(d => d.PageUrl!)];
            // With no disabled URLs the menu list is left untouched, and a null UserMenus is
            // skipped by the null-conditional call.
            if (disabledUrls.Count > 0)
                info.UserMenus?.RemoveAll(m => disabledUrls.Contains(m.Url));
        };

        // 注册流程删除桥接 —— 让OA流程引擎在标记删除时级联删除业务实体
        BizStatusBridge.RegisterDeleteHandler(async (db, bizUrl, bizId) =>
        {
            // Deletes by id from the table for the matching entity type. URLs not listed are
            // ignored, so no row is removed for them.
            switch (bizUrl)
            {
                case "/oa/expense": await db.DeleteAsync<ExpenseReimbursement>(bizId); break;
                case "/oa/trip": await db.DeleteAsync<BusinessTripRequest>(bizId); break;
                case "/oa/vehicle": await db.DeleteAsync<VehicleUsageRequest>(bizId); break;
                case "/oa/seal": await db.DeleteAsync<SealUsageRequest>(bizId); break;
                case "/oa/overtime": await db.DeleteAsync<OvertimeRequest>(bizId); break;
                case "/oa/contract": await db.DeleteAsync<ContractSigningRequest>(bizId); break;
                case "/oa/purchase": await db.DeleteAsync<PurchaseRequest>(bizId); break;
                case "/oa/recruitment": await db.DeleteAsync<RecruitmentRequest>(bizId); break;
                case "/oa/meeting": await db.DeleteAsync<MeetingRequest>(bizId); break;
                case "/oa/leave": await db.DeleteAsync<LeaveRequest>(bizId); break;
            }
        });
    }
}
