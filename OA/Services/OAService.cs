/*
 * Manages the drafting, deleting and submission for approval of several kinds of office
 * application records, such as expense, trip, vehicle, seal, leave and payment forms, all based on
 * FlowEntity. The per-kind public methods are thin wrappers: each supplies its own number prefix,
 * applicant defaults and display text, then delegates to three generic helpers.
 * SaveFlowEntityAsync stores a draft and opens a draft SysFlow. SubmitFlowAsync resolves a
 * published flow definition, finds its first approval node and its approvers, then writes the
 * record, the SysFlow, one task per approver and a log entry in a single transaction.
 * DeleteFlowEntitiesAsync refuses records under approval. All paths take the company number and
 * user names from CurrentUser.
 */
using Known;
using Known.Core;
using Known.Data;
using Known.Entities;
using Known.WorkFlows;
using OA.Entities;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq.Expressions;

namespace OA.Services;

/// <summary>
/// OA服务实现类。
/// </summary>
[WebApi]
[Service(ServiceLifetime.Scoped)]
class OAService : ServiceBase, IOAService
{
    /// <summary>
    /// Flow codes are matched against SysFlowDef.Code when submitting. If no published definition
    /// carries the code, SubmitFlowAsync falls back to the form definition registered for the
    /// kind's page address.
    /// </summary>
    private const string FlowExpense = "Expense";
    private const string FlowTrip = "BusinessTrip";
    private const string FlowVehicle = "VehicleUsage";
    private const string FlowSeal = "SealUsage";
    private const string FlowOvertime = "Overtime";
    private const string FlowContract = "Contract";
    private const string FlowPurchase = "Purchase";
    private const string FlowRecruitment = "Recruitment";
    private const string FlowMeeting = "Meeting";
    private const string FlowPayment = "Payment";

    /// <summary>
    /// Database and CurrentUser, used throughout, come from ServiceBase through this context.
    /// </summary>
    public OAService(Context context) : base(context) { }

    #region 报销管理

    /// <summary>
    /// The paging criteria go to the database unchanged, so any filtering, sorting or page size
    /// comes entirely from the caller.
    /// </summary>
    public Task<PagingResult<ExpenseReimbursement>> QueryExpensesAsync(PagingCriteria criteria)
        => Database.QueryPageAsync<ExpenseReimbursement>(criteria);

    /// <summary>
    /// A blank id and an id with no stored row both yield a fresh empty entity, so callers never
    /// receive null and can open a blank form with the result.
    /// </summary>
    public async Task<ExpenseReimbursement> GetExpenseAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return new ExpenseReimbursement();
        return await Database.QueryByIdAsync<ExpenseReimbursement>(id) ?? new ExpenseReimbursement();
    }

    /// <summary>
    /// The callback runs only when no stored row has this Id, and it also checks info.IsNew, so
    /// defaults are applied only when both agree. The number is kept if the client supplied one.
    /// Otherwise it is "BX", a 14-digit local timestamp and a random 100–998 (Next excludes 999),
    /// giving 19 characters in all.
    /// </summary>
    public async Task<Result> SaveExpenseAsync(ExpenseReimbursement info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                info.ExpNo ??= $"BX{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    public async Task<Result> DeleteExpensesAsync(List<ExpenseReimbursement> infos)
    {
        // The message is built from the stored record, so the number shown is the saved one rather
        // than the one the client sent.
        return await DeleteFlowEntitiesAsync(infos, i => $"报销单【{i.ExpNo}】正在审批中，不能删除");
    }

    /// <summary>
    /// The log note combines type and amount, for example "{ExpType} 350元". The page address is
    /// stored on the flow and serves as the fallback key for finding a form definition.
    /// </summary>
    public async Task<Result> SubmitExpenseAsync(ExpenseReimbursement info)
        => await SubmitFlowAsync(info, FlowExpense, info.ExpNo!,
            $"报销申请-{info.ApplyName}({info.ExpNo})",
            $"{info.ExpType} {info.Amount}元",
            "/oa/expense");

    #endregion

    #region 出差申请

    public Task<PagingResult<BusinessTripRequest>> QueryTripsAsync(PagingCriteria criteria)
        => Database.QueryPageAsync<BusinessTripRequest>(criteria);

    public async Task<BusinessTripRequest> GetTripAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return new BusinessTripRequest();
        return await Database.QueryByIdAsync<BusinessTripRequest>(id) ?? new BusinessTripRequest();
    }

    public async Task<Result> SaveTripAsync(BusinessTripRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Same numbering scheme as expenses, with the prefix "CC". Applicant, time and the
                // Draft status are set only for new records.
                info.TripNo ??= $"CC{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    public async Task<Result> DeleteTripsAsync(List<BusinessTripRequest> infos)
    {
        // Any selected trip still under approval aborts the whole batch before anything is
        // deleted.
        return await DeleteFlowEntitiesAsync(infos, i => $"出差单【{i.TripNo}】正在审批中，不能删除");
    }

    /// <summary>
    /// The log note reads destination and day count, for example "{Destination} 3天".
    /// </summary>
    public async Task<Result> SubmitTripAsync(BusinessTripRequest info)
        => await SubmitFlowAsync(info, FlowTrip, info.TripNo!,
            $"出差申请-{info.ApplyName}({info.TripNo})",
            $"{info.Destination} {info.Days}天",
            "/oa/trip");

    #endregion

    #region 用车申请

    public Task<PagingResult<VehicleUsageRequest>> QueryVehiclesAsync(PagingCriteria criteria)
        => Database.QueryPageAsync<VehicleUsageRequest>(criteria);

    public async Task<VehicleUsageRequest> GetVehicleAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return new VehicleUsageRequest();
        return await Database.QueryByIdAsync<VehicleUsageRequest>(id) ?? new VehicleUsageRequest();
    }

    public async Task<Result> SaveVehicleAsync(VehicleUsageRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Number prefix "YC"; the 3-digit random suffix comes from a new Random on each
                // call.
                info.VehicleNo ??= $"YC{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    public async Task<Result> DeleteVehiclesAsync(List<VehicleUsageRequest> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => $"用车单【{i.VehicleNo}】正在审批中，不能删除");
    }

    /// <summary>
    /// The log note shows destination and passenger count, such as "{Destination} 4人".
    /// </summary>
    public async Task<Result> SubmitVehicleAsync(VehicleUsageRequest info)
        => await SubmitFlowAsync(info, FlowVehicle, info.VehicleNo!,
            $"用车申请-{info.ApplyName}({info.VehicleNo})",
            $"{info.Destination} {info.PassengerCount}人",
            "/oa/vehicle");

    #endregion

    #region 用印申请

    public Task<PagingResult<SealUsageRequest>> QuerySealsAsync(PagingCriteria criteria)
        => Database.QueryPageAsync<SealUsageRequest>(criteria);

    public async Task<SealUsageRequest> GetSealAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return new SealUsageRequest();
        return await Database.QueryByIdAsync<SealUsageRequest>(id) ?? new SealUsageRequest();
    }

    public async Task<Result> SaveSealAsync(SealUsageRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Number prefix "YY"; other new-record defaults match the other kinds.
                info.SealNo ??= $"YY{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    public async Task<Result> DeleteSealsAsync(List<SealUsageRequest> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => $"用印单【{i.SealNo}】正在审批中，不能删除");
    }

    /// <summary>
    /// The log note pairs the seal type with the file name. The stored seal type is the label text
    /// itself.
    /// </summary>
    public async Task<Result> SubmitSealAsync(SealUsageRequest info)
        => await SubmitFlowAsync(info, FlowSeal, info.SealNo!,
            $"用印申请-{info.ApplyName}({info.SealNo})",
            $"{info.SealType} {info.FileName}",
            "/oa/seal");

    #endregion

    #region 加班申请

    public Task<PagingResult<OvertimeRequest>> QueryOvertimesAsync(PagingCriteria criteria)
        => Database.QueryPageAsync<OvertimeRequest>(criteria);

    public async Task<OvertimeRequest> GetOvertimeAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return new OvertimeRequest();
        return await Database.QueryByIdAsync<OvertimeRequest>(id) ?? new OvertimeRequest();
    }

    public async Task<Result> SaveOvertimeAsync(OvertimeRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Number prefix "JB".
                info.OvertimeNo ??= $"JB{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    public async Task<Result> DeleteOvertimesAsync(List<OvertimeRequest> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => $"加班单【{i.OvertimeNo}】正在审批中，不能删除");
    }

    /// <summary>
    /// The log note formats the overtime date as yyyy-MM-dd followed by the hours, for example
    /// "{date} 2小时".
    /// </summary>
    public async Task<Result> SubmitOvertimeAsync(OvertimeRequest info)
        => await SubmitFlowAsync(info, FlowOvertime, info.OvertimeNo!,
            $"加班申请-{info.ApplyName}({info.OvertimeNo})",
            $"{info.OvertimeDate:yyyy-MM-dd} {info.Hours}小时",
            "/oa/overtime");

    #endregion

    #region 合同签订申请

    public Task<PagingResult<ContractSigningRequest>> QueryContractsAsync(PagingCriteria criteria)
        => Database.QueryPageAsync<ContractSigningRequest>(criteria);

    public async Task<ContractSigningRequest> GetContractAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return new ContractSigningRequest();
        return await Database.QueryByIdAsync<ContractSigningRequest>(id) ?? new ContractSigningRequest();
    }

    public async Task<Result> SaveContractAsync(ContractSigningRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Number prefix "HT".
                info.ContractNo ??= $"HT{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    public async Task<Result> DeleteContractsAsync(List<ContractSigningRequest> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => $"合同单【{i.ContractNo}】正在审批中，不能删除");
    }

    /// <summary>
    /// The log note shows contract type and amount in 元.
    /// </summary>
    public async Task<Result> SubmitContractAsync(ContractSigningRequest info)
        => await SubmitFlowAsync(info, FlowContract, info.ContractNo!,
            $"合同签订申请-{info.ApplyName}({info.ContractNo})",
            $"{info.ContractType} {info.ContractAmount}元",
            "/oa/contract");

    #endregion

    #region 采购申请

    public Task<PagingResult<PurchaseRequest>> QueryPurchasesAsync(PagingCriteria criteria)
        => Database.QueryPageAsync<PurchaseRequest>(criteria);

    public async Task<PurchaseRequest> GetPurchaseAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return new PurchaseRequest();
        return await Database.QueryByIdAsync<PurchaseRequest>(id) ?? new PurchaseRequest();
    }

    public async Task<Result> SavePurchaseAsync(PurchaseRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Number prefix "CG".
                info.PurchaseNo ??= $"CG{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    public async Task<Result> DeletePurchasesAsync(List<PurchaseRequest> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => $"采购单【{i.PurchaseNo}】正在审批中，不能删除");
    }

    /// <summary>
    /// The log note joins item name, quantity and unit with no separator between the last two, for
    /// example "{ItemName} 10台".
    /// </summary>
    public async Task<Result> SubmitPurchaseAsync(PurchaseRequest info)
        => await SubmitFlowAsync(info, FlowPurchase, info.PurchaseNo!,
            $"采购申请-{info.ApplyName}({info.PurchaseNo})",
            $"{info.ItemName} {info.Quantity}{info.Unit}",
            "/oa/purchase");

    #endregion

    #region 招聘申请

    public Task<PagingResult<RecruitmentRequest>> QueryRecruitmentsAsync(PagingCriteria criteria)
        => Database.QueryPageAsync<RecruitmentRequest>(criteria);

    public async Task<RecruitmentRequest> GetRecruitmentAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return new RecruitmentRequest();
        return await Database.QueryByIdAsync<RecruitmentRequest>(id) ?? new RecruitmentRequest();
    }

    public async Task<Result> SaveRecruitmentAsync(RecruitmentRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Number prefix "ZP".
                info.RecruitNo ??= $"ZP{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    public async Task<Result> DeleteRecruitmentsAsync(List<RecruitmentRequest> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => $"招聘单【{i.RecruitNo}】正在审批中，不能删除");
    }

    /// <summary>
    /// The log note shows the position and headcount, such as "{PositionName} 2人".
    /// </summary>
    public async Task<Result> SubmitRecruitmentAsync(RecruitmentRequest info)
        => await SubmitFlowAsync(info, FlowRecruitment, info.RecruitNo!,
            $"招聘申请-{info.ApplyName}({info.RecruitNo})",
            $"{info.PositionName} {info.Headcount}人",
            "/oa/recruitment");

    #endregion

    #region 会议申请

    public Task<PagingResult<MeetingRequest>> QueryMeetingsAsync(PagingCriteria criteria)
        => Database.QueryPageAsync<MeetingRequest>(criteria);

    public async Task<MeetingRequest> GetMeetingAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return new MeetingRequest();
        return await Database.QueryByIdAsync<MeetingRequest>(id) ?? new MeetingRequest();
    }

    public async Task<Result> SaveMeetingAsync(MeetingRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Number prefix "HY".
                info.MeetingNo ??= $"HY{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    public async Task<Result> DeleteMeetingsAsync(List<MeetingRequest> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => $"会议单【{i.MeetingNo}】正在审批中，不能删除");
    }

    /// <summary>
    /// The log note shows the meeting title and participant count.
    /// </summary>
    public async Task<Result> SubmitMeetingAsync(MeetingRequest info)
        => await SubmitFlowAsync(info, FlowMeeting, info.MeetingNo!,
            $"会议申请-{info.ApplyName}({info.MeetingNo})",
            $"{info.MeetingTitle} {info.ParticipantCount}人",
            "/oa/meeting");

    #endregion

    #region 付款申请

    public Task<PagingResult<PaymentRequest>> QueryPaymentsAsync(PagingCriteria criteria)
        => Database.QueryPageAsync<PaymentRequest>(criteria);

    public async Task<PaymentRequest> GetPaymentAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return new PaymentRequest();
        return await Database.QueryByIdAsync<PaymentRequest>(id) ?? new PaymentRequest();
    }

    public async Task<Result> SavePaymentAsync(PaymentRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Number prefix "FK". The save path is the same as for the other kinds, including
                // the draft flow, whose page address comes from _entityBizUrls.
                info.PaymentNo ??= $"FK{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    /// <summary>
    /// Delete follows the same rule as the other kinds: records in status "Verifing" block the
    /// whole batch.
    /// </summary>
    public async Task<Result> DeletePaymentsAsync(List<PaymentRequest> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => $"付款单【{i.PaymentNo}】正在审批中，不能删除");
    }

    #endregion

    #region 请假申请

    public Task<PagingResult<LeaveRequest>> QueryLeaveRequestsAsync(PagingCriteria criteria)
        => Database.QueryPageAsync<LeaveRequest>(criteria);

    public async Task<LeaveRequest> GetLeaveRequestAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return new LeaveRequest();
        return await Database.QueryByIdAsync<LeaveRequest>(id) ?? new LeaveRequest();
    }

    public async Task<Result> SaveLeaveRequestAsync(LeaveRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Number prefix "LV".
                info.LeaveNo ??= $"LV{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    public async Task<Result> DeleteLeaveRequestsAsync(List<LeaveRequest> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => $"请假单【{i.LeaveNo}】正在审批中，不能删除");
    }

    /// <summary>
    /// The flow code is the literal "Leave", so a published SysFlowDef must carry exactly that
    /// code, or the form definition for "/oa/leave" must link one.
    /// </summary>
    public async Task<Result> SubmitLeaveRequestAsync(LeaveRequest info)
        => await SubmitFlowAsync(info, "Leave", info.LeaveNo!,
            $"请假申请-{info.ApplyName}({info.LeaveNo})",
            $"{info.LeaveType} {info.Days}天",
            "/oa/leave");

    #endregion

    #region 泛型基础方法

    /// <summary>
    /// 通用：保存流程实体（新增时创建草稿流程记录）。
    /// </summary>
    private async Task<Result> SaveFlowEntityAsync<T>(T info, Action onNew) where T : FlowEntity, new()
    {
        // Whether the record is new is decided by the stored row, not by the client: an unknown or
        // empty Id gives a new T whose IsNew is true. The callback mutates info, which FillModel
        // below then copies onto model.
        var model = await Database.QueryByIdAsync<T>(info.Id) ?? new T();
        if (model.IsNew) onNew.Invoke();
        
        if (model.IsNew)
        {
            // The department is filled in by reflection only for new records. T must have a
            // property named Department whose current value is null or empty, and the user must
            // have a non-blank OrgName; other types and already-filled values are left alone.
            var departmentName = CurrentUser?.OrgName;
            if (!string.IsNullOrWhiteSpace(departmentName))
            {
                var departmentProperty = typeof(T).GetProperty("Department");
                if (departmentProperty != null && string.IsNullOrEmpty(departmentProperty.GetValue(info) as string))
                {
                    departmentProperty.SetValue(info, departmentName);
                }
            }
        }
        // Incoming fields are copied first. CompNo is then overwritten from the current user, so
        // whatever company the client sent is replaced.
        model.FillModel(info);
        model.CompNo = CurrentUser?.CompNo;
        // Validation runs before any write; an invalid result returns without opening a
        // transaction.
        var result = model.ValidCommit(Context);
        if (!result.IsValid) return result;
        // IsNew is captured before saving because the draft-flow branch inside the transaction
        // must see the pre-save state, while model.IsNew may change once SaveAsync runs.
        var isNew = model.IsNew;
        var saveResult = await Database.TransactionAsync("保存", async d =>
        {
            await d.SaveAsync(model);
            // The workflow columns are then written explicitly by SQL on the same transaction, so
            // they match the model as it stands after FillModel.
            await UpdateFlowFieldsAsync(d, model);
            // 新增时若无同 Id 的流程记录，则创建草稿流程记录
            if (isNew && !string.IsNullOrWhiteSpace(model.ApplyBy))
            {
                // A draft flow is created only for new records with a non-blank applicant and no
                // existing SysFlow for this BizId, so saving again never adds a second flow.
                var flow = await d.QueryAsync<SysFlow>(f => f.BizId == model.Id);
                if (flow == null)
                {
                    // The draft flow has an empty FlowCode and takes its BizUrl from
                    // _entityBizUrls by type name; a type missing from the map gets an empty
                    // string. ApplyTime falls back to now when the model has none.
                    flow = new SysFlow
                    {
                        FlowCode = "",
                        FlowName = "草稿",
                        FlowStatus = "Open",
                        BizId = model.Id,
                        BizName = $"{model.ApplyBy}的申请",
                        BizUrl = _entityBizUrls.TryGetValue(typeof(T).Name, out var url) ? url : "",
                        BizStatus = "Draft",
                        CurrStep = "草稿",
                        CurrBy = model.ApplyBy,
                        ApplyBy = model.ApplyBy,
                        ApplyTime = model.ApplyTime ?? DateTime.Now,
                        CompNo = CurrentUser?.CompNo,
                        AppId = CurrentUser?.AppId
                    };
                    await d.SaveAsync(flow);
                }
            }
        }, model);
        // The saved state, including any generated Id and number, is copied back onto the caller's
        // object, and IsNew is synced.
        info.FillModel(model);
        info.IsNew = model.IsNew;
        return saveResult;
    }

    /// <summary>
    /// 通用：删除流程实体（带审批中检查）。
    /// </summary>
    private async Task<Result> DeleteFlowEntitiesAsync<T>(List<T> infos, Func<T, string> getApprovingMsg) where T : FlowEntity, new()
    {
        // A null or empty selection is rejected before any lookup.
        if (infos == null || infos.Count == 0) return Result.Error("请至少选择一条记录进行操作！");
        foreach (var info in infos)
        {
            // The check uses the stored status, falling back to the passed object when no row is
            // found. Only "Verifing" blocks deletion; the first such record ends the loop with its
            // message.
            var stored = await Database.QueryByIdAsync<T>(info.Id) ?? info;
            if (stored.BizStatus == "Verifing") return Result.Error(getApprovingMsg(stored));
        }
        // Each record is deleted together with only its SysFlow rows in status "Draft"; flows in
        // any other status are kept.
        return await Database.TransactionAsync("删除", async d =>
        {
            foreach (var info in infos)
            {
                await d.DeleteAsync<T>(info.Id);
                await d.DeleteAsync<SysFlow>(f => f.BizId == info.Id && f.BizStatus == "Draft");
            }
        });
    }

    /// <summary>
    /// 通用：提交流程审批（生成流程单、设置 BizStatus=Verifing、创建待办任务）。
    /// </summary>
    private async Task<Result> SubmitFlowAsync<T>(T info, string flowCode, string bizNo,
        string bizName, string logNote, string bizUrl = "") where T : FlowEntity, new()
    {
        // Records in "Verifing" or "Pass" cannot be submitted. Any other status may be submitted,
        // including a null status on an unsaved record.
        var model = await Database.QueryByIdAsync<T>(info.Id) ?? new T();
        if (model.BizStatus is "Verifing" or "Pass") return Result.Error("只有草稿或退回状态的单据才能提交");
        model.FillModel(info);
        model.CompNo = CurrentUser?.CompNo;
        var result = model.ValidCommit(Context);
        if (!result.IsValid) return result;
        // 先按流程编码匹配已发布的流程定义，找不到再按页面地址关联的表单定义匹配
        var flowDef = await Database.QueryAsync<SysFlowDef>(f => f.Code == flowCode && f.Status == "Published");
        if (flowDef == null && !string.IsNullOrWhiteSpace(bizUrl))
        {
            var formDef = await Database.QueryAsync<SysFormDef>(f => f.PageUrl == bizUrl && f.Status == "Enabled");
            if (formDef != null)
                flowDef = await Database.QueryAsync<SysFlowDef>(f => f.FormDefId == formDef.Id && f.Status == "Published");
        }
        if (flowDef == null) return Result.Error("流程未配置或未发布，请联系管理员");

        // The first approval node is the one with the lowest OrderNo among nodes of type
        // "Approval"; nodes of other types are not considered.
        var nodes = await Database.QueryListAsync<SysFlowNode>(n => n.FlowDefId == flowDef.Id);
        var firstApprovalNode = nodes.Where(n => n.NodeType == "Approval").OrderBy(n => n.OrderNo).FirstOrDefault();
        if (firstApprovalNode == null) return Result.Error("流程未配置审批节点");

        var res = await Database.TransactionAsync("提交审批", async d =>
        {
            // The first save stores the edited fields. The second save, after the status change,
            // stores Verifing together with the current step and handler.
            await d.SaveAsync(model);
            // 更新业务单据状态为审批中
            model.BizStatus = "Verifing";
            model.CurrStep = firstApprovalNode.NodeName;
            var assignees = await GetFlowAssigneesAsync(d, firstApprovalNode);
            // An empty approver list becomes an exception inside the transaction rather than a
            // Result, so the submit stops before any flow or task is written.
            if (assignees.Count == 0) throw new Exception($"审批节点【{firstApprovalNode.NodeName}】没有审批人");
            // CurrBy names only the first approver. For example, with three role members all three
            // receive tasks, but CurrBy holds the first one's user name.
            model.CurrBy = assignees.FirstOrDefault().UserName ?? "";
            await d.SaveAsync(model);
            await UpdateFlowFieldsAsync(d, model);

            // 创建或更新流程审批单
            var flow = await d.QueryAsync<SysFlow>(f => f.BizId == model.Id);
            flow ??= new SysFlow { CompNo = CurrentUser?.CompNo, AppId = CurrentUser?.AppId };
            flow.FlowCode = flowDef.Code;
            flow.FlowName = flowDef.Name;
            flow.FlowStatus = "Open";
            flow.BizId = model.Id;
            flow.BizName = bizName;
            flow.BizUrl = bizUrl;
            flow.BizStatus = "Verifing";
            flow.CurrStep = firstApprovalNode.NodeName;
            flow.CurrBy = model.CurrBy;
            // The applicant and apply time are reset to the current submitter and now, replacing
            // the draft values.
            flow.ApplyBy = CurrentUser?.UserName;
            flow.ApplyTime = DateTime.Now;
            await d.SaveAsync(flow);
            // 创建待办任务
            foreach (var (userId, userName) in assignees)
            {
                var task = new SysFlowTask
                {
                    FlowId = flow.Id,
                    NodeId = firstApprovalNode.Id,
                    NodeName = firstApprovalNode.NodeName,
                    AssigneeId = userId,
                    AssigneeName = userName,
                    Status = "Pending",
                    FlowName = flow.FlowName,
                    BizName = flow.BizName,
                    ApplyBy = flow.ApplyBy,
                    CompNo = CurrentUser?.CompNo,
                    AppId = CurrentUser?.AppId
                };
                await d.SaveAsync(task);
            }
            // The submission is logged on the flow with the kind-specific note.
            await Known.WorkFlows.FlowExtension.AddFlowLogAsync(d, flow.Id, "提交", "提交", logNote);
        }, model);
        info.FillModel(model);
        info.IsNew = model.IsNew;
        return res;
    }

    /// <summary>
    /// Returns (user name, display name) pairs. A null node or empty ApproverIds gives an empty
    /// list, which SubmitFlowAsync treats as an error.
    /// </summary>
    private async Task<List<(string UserName, string UserDisplay)>> GetFlowAssigneesAsync(Database db, SysFlowNode? node)
    {
        var result = new List<(string, string)>();
        if (node == null) return result;
        var ids = node.ApproverIds?.Split(',', StringSplitOptions.RemoveEmptyEntries) ?? [];
        if (ids.Length == 0) return result;
        // For role-type nodes, each id is a role value, and every user whose Role equals it
        // exactly is added; a missing UserName falls back to the user's Id.
        if (node.ApproverType == "Role")
        {
            foreach (var roleId in ids)
            {
                var users = await db.QueryListAsync<SysUser>(u => u.Role == roleId);
                foreach (var u in users)
                    result.Add((u.UserName ?? u.Id, u.Name ?? u.UserName!));
            }
        }
        else
        {
            // ApproverNames is matched to ApproverIds by index. Each id is tried as a user Id,
            // then as a UserName, then, if a name exists at the same index, as a user's Name.
            var names = node.ApproverNames?.Split(',', StringSplitOptions.RemoveEmptyEntries) ?? [];
            for (int i = 0; i < ids.Length; i++)
            {
                var id = ids[i];
                // 先按 Id 查，找不到再按 UserName 查，最后按姓名查
                var user = await db.QueryByIdAsync<SysUser>(id);
                user ??= await db.QueryAsync<SysUser>(u => u.UserName == id);
                if (user == null && i < names.Length)
                {
                    var nameVal = names[i];
                    user = await db.QueryAsync<SysUser>(u => u.Name == nameVal);
                }
                // An unresolved approver is still added with its raw id. For example, ids "x,y"
                // with names "N1" leave an unresolved y as ("y","y"), because no name exists at
                // index 1.
                if (user != null)
                    result.Add((user.UserName ?? user.Id, user.Name ?? user.UserName!));
                else
                    result.Add((ids[i], i < names.Length ? names[i] : ids[i]));
            }
        }
        return result;
    }

    /// <summary>
    /// The table name is the entity type name, so the type and table must share a name. Only the
    /// workflow columns are updated, matched by Id; a missing row updates nothing.
    /// </summary>
    public static async Task UpdateFlowFieldsAsync<T>(Database db, T model) where T : FlowEntity, new()
    {
        var tableName = typeof(T).Name;
        var sql = $@"UPDATE [{tableName}] set BizStatus=@BizStatus,CurrStep=@CurrStep,CurrBy=@CurrBy,ApplyBy=@ApplyBy,ApplyTime=@ApplyTime,VerifyBy=@VerifyBy,VerifyTime=@VerifyTime,VerifyNote=@VerifyNote where Id=@Id";
        await db.ExecuteAsync(sql, new
        {
            model.BizStatus,
            model.CurrStep,
            model.CurrBy,
            model.ApplyBy,
            model.ApplyTime,
            model.VerifyBy,
            model.VerifyTime,
            model.VerifyNote,
            model.Id
        });
    }

    /// <summary>
    /// Keyed by entity type name and used only for the BizUrl of draft flows. The values match the
    /// page addresses the submit methods pass, so one record keeps the same address across draft
    /// and submission.
    /// </summary>
    private static readonly Dictionary<string, string> _entityBizUrls = new()
    {
        ["ExpenseReimbursement"] = "/oa/expense",
        ["BusinessTripRequest"] = "/oa/trip",
        ["VehicleUsageRequest"] = "/oa/vehicle",
        ["SealUsageRequest"] = "/oa/seal",
        ["OvertimeRequest"] = "/oa/overtime",
        ["ContractSigningRequest"] = "/oa/contract",
        ["PurchaseRequest"] = "/oa/purchase",
        ["RecruitmentRequest"] = "/oa/recruitment",
        ["MeetingRequest"] = "/oa/meeting",
        ["LeaveRequest"] = "/oa/leave",
        ["PaymentRequest"] = "/oa/payment",
    };

    #endregion
}
