/*
 * Seeds form and flow definitions during installation, one pair per entry in the defs table. For
 * each entry it inserts a SysFormDef when no row has that code, or backfills EntityType and
 * PageUrl on an existing row whose EntityType is blank. It then creates a published flow
 * definition with Start, department approval and End nodes, but only when no flow definition has
 * that code. Rerunning the installer therefore leaves existing flows unchanged.
 */
using Known.Data;
using Known.Models;
using Known.Entities;
using OA.Entities;

namespace OA;

public static class OAApp
{
    public static async Task OnInstallFormDefs(Database db, InstallInfo info, SystemInfo sys)
    {
        var appId = Config.App.Id;
        var compNo = info.CompNo;

        (string id, string code, string name, string route, string entityType)[] defs =
        [
            ("FormDef_Expense", "Expense", "费用报销", "/oa/expense", typeof(ExpenseReimbursement).FullName!),
            ("FormDef_Trip", "BusinessTrip", "出差申请", "/oa/trip", typeof(BusinessTripRequest).FullName!),
            ("FormDef_Vehicle", "VehicleUsage", "用车申请", "/oa/vehicle", typeof(VehicleUsageRequest).FullName!),
            ("FormDef_Seal", "SealUsage", "用章申请", "/oa/seal", typeof(SealUsageRequest).FullName!),
            ("FormDef_Overtime", "Overtime", "加班申请", "/oa/overtime", typeof(OvertimeRequest).FullName!),
            ("FormDef_Contract", "Contract", "合同审批", "/oa/contract", typeof(ContractSigningRequest).FullName!),
            ("FormDef_Purchase", "Purchase", "采购申请", "/oa/purchase", typeof(PurchaseRequest).FullName!),
            ("FormDef_Recruitment", "Recruitment", "招聘申请", "/oa/recruitment", typeof(RecruitmentRequest).FullName!),
            ("FormDef_Meeting", "Meeting", "会议申请", "/oa/meeting", typeof(MeetingRequest).FullName!),
            ("FormDef_Payment", "Payment", "付款申请", "/oa/payment", typeof(PaymentRequest).FullName!),
            ("FormDef_Leave", "Leave", "请假申请", "/oa/leave", typeof(LeaveRequest).FullName!),
        ];

        foreach (var (id, code, name, route, entityType) in defs)
        {
            // The lookup is by Code, not Id, so a row with the same code but a different Id counts
            // as existing.
            var exist = await db.QueryAsync<SysFormDef>(f => f.Code == code);
            if (exist == null)
                await db.InsertAsync(new SysFormDef { Id = id, Code = code, Name = name, PageUrl = route, EntityType = entityType, Status = "Enabled", AppId = appId, CompNo = compNo, CreateBy = info.AdminName, CreateTime = DateTime.Now });
            else if (string.IsNullOrWhiteSpace(exist.EntityType))
            {
                // Only rows with a blank EntityType reach this branch, and PageUrl is overwritten
                // here too. Rows that already have an EntityType keep all their values.
                exist.EntityType = entityType;
                exist.PageUrl = route;
                await db.SaveAsync(exist);
            }
            var flowExist = await db.QueryAsync<SysFlowDef>(f => f.Code == code);
            if (flowExist == null)
            {
                // Ids derive from the code. For "Leave" this gives "FlowDef_Leave" and node ids
                // "FlowDef_Leave_Start", "FlowDef_Leave_Approval1" and "FlowDef_Leave_End".
                var flowDefId = $"FlowDef_{code}";
                await db.InsertAsync(new SysFlowDef { Id = flowDefId, Code = code, Name = name, FormDefId = id, Status = "Published", Version = 1, AppId = appId, CompNo = compNo, CreateBy = info.AdminName, CreateTime = DateTime.Now });
                var adminUser = await db.QueryAsync<SysUser>(u => u.UserName == info.AdminName);
                // The approver's display name is the admin user's Name when a SysUser with that
                // login exists, otherwise the login name itself. ApproverIds still holds the login
                // name.
                var adminName = adminUser?.Name ?? info.AdminName;
                // OrderNo values 1, 2 and 3 fix the sequence Start, Approval1, End.
                await db.InsertAsync(new SysFlowNode { Id = $"{flowDefId}_Start", FlowDefId = flowDefId, NodeCode = "Start", NodeName = "开始", NodeType = "Start", OrderNo = 1, CompNo = compNo, AppId = appId, CreateBy = info.AdminName, CreateTime = DateTime.Now });
                await db.InsertAsync(new SysFlowNode { Id = $"{flowDefId}_Approval1", FlowDefId = flowDefId, NodeCode = "Approval1", NodeName = "部门审批", NodeType = "Approval", ApproverType = "User", ApproverIds = info.AdminName, ApproverNames = adminName, OrderNo = 2, CompNo = compNo, AppId = appId, CreateBy = info.AdminName, CreateTime = DateTime.Now });
                await db.InsertAsync(new SysFlowNode { Id = $"{flowDefId}_End", FlowDefId = flowDefId, NodeCode = "End", NodeName = "结束", NodeType = "End", OrderNo = 3, CompNo = compNo, AppId = appId, CreateBy = info.AdminName, CreateTime = DateTime.Now });
            }
        }
    }
}
