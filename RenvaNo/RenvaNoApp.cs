/*
 * Holds the app's id and name constants, a shared menu-load task, a stylesheet registration and
 * the install-time seeding of approval forms and flows. OnInstallFormDefs walks a fixed table of
 * eleven OA forms. For each Code it inserts or backfills a SysFormDef, then, if no SysFlowDef has
 * that Code, inserts a published flow with three nodes: start, one approval by the installing
 * admin, and end. Every lookup is by Code, so running it again on a seeded database adds no rows.
 */
using Known.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace RenvaNo;

using Known;
using RenvaNo.Entities;
using System.Threading.Tasks;

public static class RenvaNoApp
{
    public const string AppId = "RENVANO";
    public const string AppName = "HAHA信息管理系统";

    /// <summary>
    /// 菜单加载任务，布局组件首次渲染后等待其完成再刷新菜单；未设置时为已完成的任务。
    /// </summary>
    public static Task MenuLoadTask { get; set; } = Task.CompletedTask;

    /// <summary>
    /// Adds the stylesheet path as given, a relative "css/app.css", unlike the "_content/RenvaNo"
    /// paths that AppModule registers.
    /// </summary>
    public static void ConfigUI()
    {
        //按自己项目需求修改样式文件
        KStyleSheet.AddStyle("css/app.css");
    }

    /// <summary>
    /// 系统初始化（安装）创建表单默认数据（可选）
    /// </summary>
    public static async Task OnInstallFormDefs(Known.Data.Database db, Known.Models.InstallInfo info, SystemInfo sys)
    {
        // Records are stamped with the configured Config.App.Id, not with the AppId constant
        // above.
        var appId = Config.App.Id;
        var compNo = info.CompNo;

        // ---- 创建 11 个流程表单 ----
        var formDefs = new[]
        {
            (Id: "FormDef_Expense",    Code: "Expense",    Name: "费用报销",   Route: "/oa/expense",     Type: typeof(Entities.OA.ExpenseReimbursement).FullName!),
            (Id: "FormDef_Trip",       Code: "BusinessTrip", Name: "出差申请",   Route: "/oa/trip",        Type: typeof(Entities.OA.BusinessTripRequest).FullName!),
            (Id: "FormDef_Vehicle",    Code: "VehicleUsage", Name: "用车申请",   Route: "/oa/vehicle",     Type: typeof(Entities.OA.VehicleUsageRequest).FullName!),
            (Id: "FormDef_Seal",       Code: "SealUsage",    Name: "用章申请",   Route: "/oa/seal",        Type: typeof(Entities.OA.SealUsageRequest).FullName!),
            (Id: "FormDef_Overtime",   Code: "Overtime",    Name: "加班申请",   Route: "/oa/overtime",    Type: typeof(Entities.OA.OvertimeRequest).FullName!),
            (Id: "FormDef_Contract",   Code: "Contract",    Name: "合同审批",   Route: "/oa/contract",    Type: typeof(Entities.OA.ContractSigningRequest).FullName!),
            (Id: "FormDef_Purchase",   Code: "Purchase",    Name: "采购申请",   Route: "/oa/purchase",   Type: typeof(Entities.OA.PurchaseRequest).FullName!),
            (Id: "FormDef_Recruitment", Code: "Recruitment", Name: "招聘申请", Route: "/oa/recruitment", Type: typeof(Entities.OA.RecruitmentRequest).FullName!),
            (Id: "FormDef_Meeting",    Code: "Meeting",     Name: "会议申请",   Route: "/oa/meeting",     Type: typeof(Entities.OA.MeetingRequest).FullName!),
            (Id: "FormDef_Payment",    Code: "Payment",    Name: "付款申请",   Route: "/oa/payment",     Type: typeof(Entities.OA.PaymentRequest).FullName!),
            (Id: "FormDef_Leave",      Code: "Leave",      Name: "请假申请",   Route: "/oa/leave",       Type: typeof(Entities.OA.LeaveRequest).FullName!),
        };

        // Each tuple gives the form Id, Code, display name, page route and full CLR type name of
        // its entity, which is stored in EntityType.
        foreach (var f in formDefs)
        {
            // The existence check filters on Code alone, so a form with a different Id but the
            // same Code counts as present.
            var existForm = await db.QueryAsync<SysFormDef>(x => x.Code == f.Code);
            if (existForm == null)
            {
                // A new form gets the fixed Id from the table, for example "FormDef_Leave", and
                // starts as "Enabled". AppModule hides menus only for "Disabled" forms, so its
                // page stays visible.
                await db.InsertAsync(new SysFormDef
                {
                    Id = f.Id,
                    Code = f.Code,
                    Name = f.Name,
                    PageUrl = f.Route,
                    EntityType = f.Type,
                    Status = "Enabled",
                    AppId = appId,
                    CompNo = compNo,
                    CreateBy = info.AdminName,
                    CreateTime = DateTime.Now
                });
            }
            else if (string.IsNullOrWhiteSpace(existForm.EntityType))
            {
                // Only forms with a blank EntityType are touched, and their PageUrl is overwritten
                // with the table route too. Forms that already have an EntityType keep their own
                // route.
                existForm.EntityType = f.Type;
                existForm.PageUrl = f.Route;
                await db.SaveAsync(existForm);
            }

            // ---- 为每个表单创建对应的流程定义 ----
            var existFlow = await db.QueryAsync<SysFlowDef>(x => x.Code == f.Code);
            // This check is separate from the form branch, so a form that already existed still
            // gets a flow if none has its Code.
            if (existFlow == null)
            {
                // Node ids extend the flow id. For Code "Expense" the flow is "FlowDef_Expense"
                // and its nodes are "FlowDef_Expense_Start", "FlowDef_Expense_Approval1" and
                // "FlowDef_Expense_End".
                var flowDefId = "FlowDef_" + f.Code;

                // The flow is linked through FormDefId to the table's Id, such as
                // "FormDef_Expense". It is created as Published with Version 1.
                await db.InsertAsync(new SysFlowDef
                {
                    Id = flowDefId,
                    Code = f.Code,
                    Name = f.Name,
                    FormDefId = f.Id,
                    Status = "Published",
                    Version = 1,
                    AppId = appId,
                    CompNo = compNo,
                    CreateBy = info.AdminName,
                    CreateTime = DateTime.Now
                });

                // 查找管理员用户姓名用于审批人
                var adminUser = await db.QueryAsync<Known.Entities.SysUser>(u => u.UserName == info.AdminName);
                // ApproverIds holds the login name, and ApproverNames holds the user's display
                // name. When no SysUser matches, or the Name is null, the login name is used for
                // both.
                var adminName = adminUser?.Name ?? info.AdminName;

                // 开始节点
                await db.InsertAsync(new SysFlowNode
                {
                    Id = flowDefId + "_Start",
                    FlowDefId = flowDefId,
                    NodeCode = "Start",
                    NodeName = "开始",
                    NodeType = "Start",
                    OrderNo = 1,
                    CompNo = compNo,
                    AppId = appId,
                    CreateBy = info.AdminName,
                    CreateTime = DateTime.Now
                });

                // 审批节点（审批人 = 管理员）
                await db.InsertAsync(new SysFlowNode
                {
                    Id = flowDefId + "_Approval1",
                    FlowDefId = flowDefId,
                    NodeCode = "Approval1",
                    NodeName = "部门审批",
                    NodeType = "Approval",
                    ApproverType = "User",
                    ApproverIds = info.AdminName,
                    ApproverNames = adminName,
                    OrderNo = 2,
                    CompNo = compNo,
                    AppId = appId,
                    CreateBy = info.AdminName,
                    CreateTime = DateTime.Now
                });

                // 结束节点
                await db.InsertAsync(new SysFlowNode
                {
                    Id = flowDefId + "_End",
                    FlowDefId = flowDefId,
                    NodeCode = "End",
                    NodeName = "结束",
                    NodeType = "End",
                    OrderNo = 3,
                    CompNo = compNo,
                    AppId = appId,
                    CreateBy = info.AdminName,
                    CreateTime = DateTime.Now
                });
            }
        }
    }
}
