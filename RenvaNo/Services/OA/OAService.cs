/*
 * Exposes paging, lookup, save, delete and approval submission for ten OA request types: expense,
 * trip, vehicle, seal, overtime, contract, purchase, recruitment, meeting and leave. Payment
 * requests get only paging, lookup, save and delete. Each per-type method fills its own number
 * prefix, applicant fields and log text, then delegates to three shared generic helpers.
 * SaveFlowEntityAsync stores a record and, for a new one, a "Draft" SysFlow row.
 * DeleteFlowEntitiesAsync refuses batches containing a record in "Verifing" status.
 * SubmitFlowAsync locates a published flow definition and its first approval node, then writes the
 * entity, the SysFlow row, one SysFlowTask per approver and a log entry in a single transaction.
 * Submitting an unsaved request saves it first, so the draft-creation path always runs before
 * submission for new records.
 */
using Known;
using Known.Data;
using Known.Extensions;
using Known.WorkFlows;
using RenvaNo.Entities;
using RenvaNo.Entities.OA;

namespace RenvaNo.Services.OA;

[WebApi, Service]
internal class OAService : ServiceBase, IOAService
{
    /// <summary>
    /// Flow codes passed to SubmitFlowAsync and matched against SysFlowDef.Code of a published
    /// definition; the leave flow passes the literal "Leave" instead of a constant here.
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

    public OAService(Context context) : base(context)
    {
    }

    #region 费用报销单

    /// <summary>
    /// Pure pass-through: filtering, sorting and paging are all taken from the criteria by
    /// Database.QueryPageAsync, with no status or company filter added here.
    /// </summary>
    public Task<PagingResult<ExpenseReimbursement>> QueryExpensesAsync(PagingCriteria criteria)
    {
        return Database.QueryPageAsync<ExpenseReimbursement>(criteria);
    }

    /// <summary>
    /// Never returns null: a blank id or an id with no stored row both yield a fresh empty entity,
    /// which callers can treat as a new form.
    /// </summary>
    public async Task<ExpenseReimbursement> GetExpenseAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new ExpenseReimbursement();

        return await Database.QueryByIdAsync<ExpenseReimbursement>(id) ?? new ExpenseReimbursement();
    }

    /// <summary>
    /// The callback runs inside SaveFlowEntityAsync only when no stored record matches info.Id, and
    /// it fires before the incoming values are copied onto the model, so the number and applicant
    /// set here reach the database.
    /// </summary>
    public async Task<Result> SaveExpenseAsync(ExpenseReimbursement info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // The ??= keeps a number the client already sent; otherwise it builds "BX" plus a
                // 14-digit yyyyMMddHHmmss timestamp plus a three-digit random suffix from 100 to
                // 998, giving 19 characters in all.
                info.ExpNo ??= $"BX{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    /// <summary>
    /// The message factory receives the stored record, not the client copy, so the number shown is
    /// the one in the database.
    /// </summary>
    public async Task<Result> DeleteExpensesAsync(List<ExpenseReimbursement> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => "报销单【" + i.ExpNo + "】正在审批中，不能删除");
    }

    public async Task<Result> SubmitExpenseAsync(ExpenseReimbursement info)
    {
        // A request not yet stored gets its number and applicant as a draft first.
        if (await Database.QueryByIdAsync<ExpenseReimbursement>(info.Id) == null) await SaveExpenseAsync(info);
        // After the draft save above, info carries the stored Id, so SubmitFlowAsync's own lookup
        // finds the record and applies its status check to it; the log note here is the expense
        // type followed by the amount and the unit 元.
        return await SubmitFlowAsync(info, FlowExpense,
            bizNo: info.ExpNo,
            bizName: $"报销申请-{info.ApplyName}({info.ExpNo})",
            logNote: $"{info.ExpType} {info.Amount}元",
            bizUrl: "/oa/expense");
    }

    #endregion

    #region 出差申请单

    public Task<PagingResult<BusinessTripRequest>> QueryTripsAsync(PagingCriteria criteria)
    {
        return Database.QueryPageAsync<BusinessTripRequest>(criteria);
    }

    public async Task<BusinessTripRequest> GetTripAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new BusinessTripRequest();

        return await Database.QueryByIdAsync<BusinessTripRequest>(id) ?? new BusinessTripRequest();
    }

    /// <summary>
    /// Same save pattern as expenses; a trip number gets the prefix "CC" and the same
    /// timestamp-plus-random layout.
    /// </summary>
    public async Task<Result> SaveTripAsync(BusinessTripRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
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
        // A trip in "Verifing" status blocks the whole batch, and none of the selected trips is
        // deleted.
        return await DeleteFlowEntitiesAsync(infos, i => "出差单【" + i.TripNo + "】正在审批中，不能删除");
    }

    /// <summary>
    /// Trips use the destination and day count as the submission log note; the bizUrl here also
    /// serves as the fallback key for finding a form-linked flow definition.
    /// </summary>
    public async Task<Result> SubmitTripAsync(BusinessTripRequest info)
    {
        if (await Database.QueryByIdAsync<BusinessTripRequest>(info.Id) == null) await SaveTripAsync(info);
        return await SubmitFlowAsync(info, FlowTrip,
            bizNo: info.TripNo,
            bizName: $"出差申请-{info.ApplyName}({info.TripNo})",
            logNote: $"{info.Destination} {info.Days}天",
            bizUrl: "/oa/trip");
    }

    /// <summary>
    /// 实体类型与业务页面路径的映射表
    /// </summary>
    private static readonly Dictionary<string, string> _entityBizUrls = new()
    {
        [nameof(ExpenseReimbursement)] = "/oa/expense",
        [nameof(BusinessTripRequest)] = "/oa/trip",
        [nameof(VehicleUsageRequest)] = "/oa/vehicle",
        [nameof(SealUsageRequest)] = "/oa/seal",
        [nameof(OvertimeRequest)] = "/oa/overtime",
        [nameof(ContractSigningRequest)] = "/oa/contract",
        [nameof(PurchaseRequest)] = "/oa/purchase",
        [nameof(RecruitmentRequest)] = "/oa/recruitment",
        [nameof(MeetingRequest)] = "/oa/meeting",
        [nameof(LeaveRequest)] = "/oa/leave",
        [nameof(PaymentRequest)] = "/oa/payment"
    };

    #endregion

    #region 用车申请单

    public Task<PagingResult<VehicleUsageRequest>> QueryVehiclesAsync(PagingCriteria criteria)
    {
        return Database.QueryPageAsync<VehicleUsageRequest>(criteria);
    }

    public async Task<VehicleUsageRequest> GetVehicleAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new VehicleUsageRequest();

        return await Database.QueryByIdAsync<VehicleUsageRequest>(id) ?? new VehicleUsageRequest();
    }

    /// <summary>
    /// Vehicle requests use the prefix "YC"; applicant fields come from CurrentUser and stay null
    /// when no user is present.
    /// </summary>
    public async Task<Result> SaveVehicleAsync(VehicleUsageRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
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
        return await DeleteFlowEntitiesAsync(infos, i => "用车单【" + i.VehicleNo + "】正在审批中，不能删除");
    }

    public async Task<Result> SubmitVehicleAsync(VehicleUsageRequest info)
    {
        if (await Database.QueryByIdAsync<VehicleUsageRequest>(info.Id) == null) await SaveVehicleAsync(info);
        // The log note combines the destination and the passenger count followed by 人.
        return await SubmitFlowAsync(info, FlowVehicle,
            bizNo: info.VehicleNo,
            bizName: $"用车申请-{info.ApplyName}({info.VehicleNo})",
            logNote: $"{info.Destination} {info.PassengerCount}人",
            bizUrl: "/oa/vehicle");
    }

    #endregion

    #region 用印申请单

    public Task<PagingResult<SealUsageRequest>> QuerySealsAsync(PagingCriteria criteria)
    {
        return Database.QueryPageAsync<SealUsageRequest>(criteria);
    }

    public async Task<SealUsageRequest> GetSealAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new SealUsageRequest();

        return await Database.QueryByIdAsync<SealUsageRequest>(id) ?? new SealUsageRequest();
    }

    public async Task<Result> SaveSealAsync(SealUsageRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Seal requests use the prefix "YY"; only new records receive a number, so editing
                // an existing one never renumbers it.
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
        return await DeleteFlowEntitiesAsync(infos, i => "用印单【" + i.SealNo + "】正在审批中，不能删除");
    }

    public async Task<Result> SubmitSealAsync(SealUsageRequest info)
    {
        if (await Database.QueryByIdAsync<SealUsageRequest>(info.Id) == null) await SaveSealAsync(info);
        // The log note is the seal type followed by the file name.
        return await SubmitFlowAsync(info, FlowSeal,
            bizNo: info.SealNo,
            bizName: $"用印申请-{info.ApplyName}({info.SealNo})",
            logNote: $"{info.SealType} {info.FileName}",
            bizUrl: "/oa/seal");
    }

    #endregion

    #region 加班申请单

    public Task<PagingResult<OvertimeRequest>> QueryOvertimesAsync(PagingCriteria criteria)
    {
        return Database.QueryPageAsync<OvertimeRequest>(criteria);
    }

    public async Task<OvertimeRequest> GetOvertimeAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new OvertimeRequest();

        return await Database.QueryByIdAsync<OvertimeRequest>(id) ?? new OvertimeRequest();
    }

    public async Task<Result> SaveOvertimeAsync(OvertimeRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Overtime requests use the prefix "JB".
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
        return await DeleteFlowEntitiesAsync(infos, i => "加班单【" + i.OvertimeNo + "】正在审批中，不能删除");
    }

    public async Task<Result> SubmitOvertimeAsync(OvertimeRequest info)
    {
        if (await Database.QueryByIdAsync<OvertimeRequest>(info.Id) == null) await SaveOvertimeAsync(info);
        // The overtime date is formatted as yyyy-MM-dd in the log note, followed by the hours and
        // 小时.
        return await SubmitFlowAsync(info, FlowOvertime,
            bizNo: info.OvertimeNo,
            bizName: $"加班申请-{info.ApplyName}({info.OvertimeNo})",
            logNote: $"{info.OvertimeDate:yyyy-MM-dd} {info.Hours}小时",
            bizUrl: "/oa/overtime");
    }

    #endregion

    #region 合同签订申请单

    public Task<PagingResult<ContractSigningRequest>> QueryContractsAsync(PagingCriteria criteria)
    {
        return Database.QueryPageAsync<ContractSigningRequest>(criteria);
    }

    public async Task<ContractSigningRequest> GetContractAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new ContractSigningRequest();

        return await Database.QueryByIdAsync<ContractSigningRequest>(id) ?? new ContractSigningRequest();
    }

    public async Task<Result> SaveContractAsync(ContractSigningRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Contract requests use the prefix "HT".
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
        return await DeleteFlowEntitiesAsync(infos, i => "合同单【" + i.ContractNo + "】正在审批中，不能删除");
    }

    public async Task<Result> SubmitContractAsync(ContractSigningRequest info)
    {
        if (await Database.QueryByIdAsync<ContractSigningRequest>(info.Id) == null) await SaveContractAsync(info);
        // The contract log note is the contract type followed by the amount and 元.
        return await SubmitFlowAsync(info, FlowContract,
            bizNo: info.ContractNo,
            bizName: $"合同签订申请-{info.ApplyName}({info.ContractNo})",
            logNote: $"{info.ContractType} {info.ContractAmount}元",
            bizUrl: "/oa/contract");
    }

    #endregion

    #region 采购申请单

    public Task<PagingResult<PurchaseRequest>> QueryPurchasesAsync(PagingCriteria criteria)
    {
        return Database.QueryPageAsync<PurchaseRequest>(criteria);
    }

    public async Task<PurchaseRequest> GetPurchaseAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new PurchaseRequest();

        return await Database.QueryByIdAsync<PurchaseRequest>(id) ?? new PurchaseRequest();
    }

    public async Task<Result> SavePurchaseAsync(PurchaseRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Purchase requests use the prefix "CG".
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
        return await DeleteFlowEntitiesAsync(infos, i => "采购单【" + i.PurchaseNo + "】正在审批中，不能删除");
    }

    public async Task<Result> SubmitPurchaseAsync(PurchaseRequest info)
    {
        if (await Database.QueryByIdAsync<PurchaseRequest>(info.Id) == null) await SavePurchaseAsync(info);
        // The quantity and unit are concatenated without a space in the log note, for example "10"
        // and "台" become "10台".
        return await SubmitFlowAsync(info, FlowPurchase,
            bizNo: info.PurchaseNo,
            bizName: $"采购申请-{info.ApplyName}({info.PurchaseNo})",
            logNote: $"{info.ItemName} {info.Quantity}{info.Unit}",
            bizUrl: "/oa/purchase");
    }

    #endregion

    #region 招聘申请单

    public Task<PagingResult<RecruitmentRequest>> QueryRecruitmentsAsync(PagingCriteria criteria)
    {
        return Database.QueryPageAsync<RecruitmentRequest>(criteria);
    }

    public async Task<RecruitmentRequest> GetRecruitmentAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new RecruitmentRequest();

        return await Database.QueryByIdAsync<RecruitmentRequest>(id) ?? new RecruitmentRequest();
    }

    public async Task<Result> SaveRecruitmentAsync(RecruitmentRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Recruitment requests use the prefix "ZP".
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
        return await DeleteFlowEntitiesAsync(infos, i => "招聘单【" + i.RecruitNo + "】正在审批中，不能删除");
    }

    public async Task<Result> SubmitRecruitmentAsync(RecruitmentRequest info)
    {
        if (await Database.QueryByIdAsync<RecruitmentRequest>(info.Id) == null) await SaveRecruitmentAsync(info);
        // The log note is the position name followed by the headcount and 人.
        return await SubmitFlowAsync(info, FlowRecruitment,
            bizNo: info.RecruitNo,
            bizName: $"招聘申请-{info.ApplyName}({info.RecruitNo})",
            logNote: $"{info.PositionName} {info.Headcount}人",
            bizUrl: "/oa/recruitment");
    }

    #endregion

    #region 会议申请单

    public Task<PagingResult<MeetingRequest>> QueryMeetingsAsync(PagingCriteria criteria)
    {
        return Database.QueryPageAsync<MeetingRequest>(criteria);
    }

    public async Task<MeetingRequest> GetMeetingAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new MeetingRequest();

        return await Database.QueryByIdAsync<MeetingRequest>(id) ?? new MeetingRequest();
    }

    public async Task<Result> SaveMeetingAsync(MeetingRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Meeting requests use the prefix "HY".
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
        return await DeleteFlowEntitiesAsync(infos, i => "会议单【" + i.MeetingNo + "】正在审批中，不能删除");
    }

    public async Task<Result> SubmitMeetingAsync(MeetingRequest info)
    {
        if (await Database.QueryByIdAsync<MeetingRequest>(info.Id) == null) await SaveMeetingAsync(info);
        // The log note is the meeting title followed by the participant count and 人.
        return await SubmitFlowAsync(info, FlowMeeting,
            bizNo: info.MeetingNo,
            bizName: $"会议申请-{info.ApplyName}({info.MeetingNo})",
            logNote: $"{info.MeetingTitle} {info.ParticipantCount}人",
            bizUrl: "/oa/meeting");
    }

    #endregion

    #region 付款申请单

    public Task<PagingResult<PaymentRequest>> QueryPaymentsAsync(PagingCriteria criteria)
    {
        return Database.QueryPageAsync<PaymentRequest>(criteria);
    }

    public async Task<PaymentRequest> GetPaymentAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new PaymentRequest();

        return await Database.QueryByIdAsync<PaymentRequest>(id) ?? new PaymentRequest();
    }

    public async Task<Result> SavePaymentAsync(PaymentRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Payment requests use the prefix "FK"; they follow the same draft-save path,
                // including creation of a draft SysFlow row.
                info.PaymentNo ??= $"FK{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    /// <summary>
    /// Same batch rule as the other types: one payment in "Verifing" status rejects the entire
    /// list.
    /// </summary>
    public async Task<Result> DeletePaymentsAsync(List<PaymentRequest> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => "付款单【" + i.PaymentNo + "】正在审批中，不能删除");
    }

    #endregion

    /// <summary>
    /// 查询请假单
    /// </summary>
    public Task<PagingResult<LeaveRequest>> QueryLeaveRequestsAsync(PagingCriteria criteria)
    {
        return Database.QueryPageAsync<LeaveRequest>(criteria);
    }

    /// <summary>
    /// 获取请假单数据
    /// </summary>
    public async Task<LeaveRequest> GetLeaveRequestAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new LeaveRequest();

        return await Database.QueryByIdAsync<LeaveRequest>(id) ?? new LeaveRequest();
    }

    /// <summary>
    /// 保存请假单数据
    /// </summary>
    public async Task<Result> SaveLeaveRequestAsync(LeaveRequest info)
    {
        return await SaveFlowEntityAsync(info, () =>
        {
            if (info.IsNew)
            {
                // Leave requests use the prefix "LV".
                info.LeaveNo ??= $"LV{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
                info.ApplyBy = CurrentUser?.UserName;
                info.ApplyName = CurrentUser?.Name;
                info.ApplyTime = DateTime.Now;
                info.BizStatus = "Draft";
            }
        });
    }

    /// <summary>
    /// 删除请假单数据
    /// </summary>
    public async Task<Result> DeleteLeaveRequestsAsync(List<LeaveRequest> infos)
    {
        return await DeleteFlowEntitiesAsync(infos, i => "请假单【" + i.LeaveNo + "】正在审批中，不能删除");
    }

    /// <summary>
    /// 提交请假单审批
    /// </summary>
    public async Task<Result> SubmitLeaveRequestAsync(LeaveRequest info)
    {
        if (await Database.QueryByIdAsync<LeaveRequest>(info.Id) == null) await SaveLeaveRequestAsync(info);
        // The flow code is passed as a literal rather than one of the class constants; the day
        // count and 天 follow the leave type in the log note.
        return await SubmitFlowAsync(info, "Leave",
            bizNo: info.LeaveNo,
            bizName: $"请假申请-{info.ApplyName}({info.LeaveNo})",
            logNote: $"{info.LeaveType} {info.Days}天",
            bizUrl: "/oa/leave");
    }

    #region 私有辅助方法

    /// <summary>
    /// 保存OA流程实体：查询现有记录、回填字段、校验后在事务中保存，新增时同时创建草稿流程记录。
    /// </summary>
    /// <typeparam name="T">OA流程实体类型</typeparam>
    /// <param name="info">前端传入的实体</param>
    /// <param name="onNew">新增时的特殊处理委托（编号生成、申请人填充等）</param>
    private async Task<Result> SaveFlowEntityAsync<T>(T info, Action onNew) where T : FlowEntity, new()
    {
        // The stored record, not the client object, becomes the entity that is validated and
        // saved; client values are layered on top by FillModel below.
        T? model = await Database.QueryByIdAsync<T>(info.Id);
        model = model ?? new T();
        // Whether a record is new is decided by the database lookup; the callback then also checks
        // info.IsNew itself, so numbering and applicant fields are set only when both agree.
        if (model.IsNew)
            onNew();
        // Department is found by reflection because FlowEntity itself is not shown to have one;
        // types without a string Department property simply skip this step, and a department the
        // client already filled in is kept.
        if (model.IsNew && !string.IsNullOrWhiteSpace(CurrentUser?.OrgName))
        {
            var prop = typeof(T).GetProperty("Department");
            if (prop != null && string.IsNullOrEmpty(prop.GetValue(info) as string))
                prop.SetValue(info, CurrentUser.OrgName);
        }
        // Copies the client's edits, including anything just set by onNew or the department step,
        // onto the model; this must follow those steps or their values would not be saved.
        model.FillModel(info);
        // The company number always comes from the current user, overriding any value the client
        // sent.
        model.CompNo = CurrentUser?.CompNo;
        var validResult = model.ValidCommit(Context);
        if (!validResult.IsValid)
            return validResult;

        // Captured before the transaction because saving may change model.IsNew, while the
        // draft-flow branch needs the state from before the save.
        bool isNew = model.IsNew;
        var result = await Database.TransactionAsync("保存", async d =>
        {
            await d.SaveAsync(model);
            // A draft flow is created only for a new record with an applicant. Because ApplyBy is
            // filled from CurrentUser?.UserName, a save without a logged-in user stores the entity
            // but no SysFlow row.
            if (isNew && !string.IsNullOrWhiteSpace(model.ApplyBy))
            {
                // Looking up an existing SysFlow by BizId before creating one keeps at most one
                // flow row per business record from this path.
                var flow = await d.QueryAsync<SysFlow>(f => f.BizId == model.Id);
                if (flow == null)
                {
                    flow = new SysFlow { FlowCode = "", FlowName = "草稿", FlowStatus = "Open", BizId = model.Id, BizName = model.ApplyBy + "的申请" };
                    // The page path is looked up by entity type name in _entityBizUrls; a type
                    // missing from that table gets an empty BizUrl.
                    flow.BizUrl = _entityBizUrls.TryGetValue(typeof(T).Name, out var url) ? url : "";
                    flow.BizStatus = "Draft";
                    flow.CurrStep = "草稿";
                    flow.CurrBy = model.ApplyBy;
                    flow.ApplyBy = model.ApplyBy;
                    // Falls back to the current time when the entity has no ApplyTime, for example
                    // when onNew did not run.
                    flow.ApplyTime = model.ApplyTime ?? DateTime.Now;
                    flow.CompNo = CurrentUser?.CompNo;
                    flow.AppId = CurrentUser?.AppId;
                    await d.SaveAsync(flow);
                }
            }
        }, model);

        // 保存成功后将服务端生成的ID和更新信息回写到前端模型，确保后续提交使用正确ID
        info.FillModel(model);
        info.IsNew = model.IsNew;
        return result;
    }

    /// <summary>
    /// 删除 OA 业务实体（含审批中状态检查）
    /// </summary>
    private async Task<Result> DeleteFlowEntitiesAsync<T>(List<T> infos, Func<T, string> getApprovingMsg) where T : FlowEntity, new()
    {
        // A null or empty list returns an error immediately, before any query runs.
        if (infos == null || infos.Count == 0)
            return Result.Error("请至少选择一条记录进行操作！");

        // The status check runs outside the transaction and stops at the first record in
        // "Verifing"; ids with no stored row pass the check and are still sent to the delete
        // below.
        foreach (var info in infos)
        {
            var model = await Database.QueryByIdAsync<T>(info.Id);
            if (model != null && model.BizStatus == "Verifing")
                return Result.Error(getApprovingMsg(model));
        }

        return await Database.TransactionAsync("删除", async d =>
        {
            foreach (var info in infos)
            {
                await d.DeleteAsync<T>(info.Id);
                // Only flow rows still in "Draft" are removed, so a flow that has been submitted
                // or finished stays in place even though its business record is deleted.
                await d.DeleteAsync<SysFlow>(f => f.BizId == info.Id && f.BizStatus == "Draft");
            }
        });
    }

    /// <summary>
    /// 保存OA流程实体并发起审批
    /// <para>流程：查询DB(编辑场景) → ValidCommit → 查流程定义 → 查首节点 → 事务保存业务数据、流程记录、审批任务和提交日志</para>
    /// </summary>
    /// <typeparam name="T">OA流程实体类型</typeparam>
    /// <param name="info">前端传入的实体</param>
    /// <param name="flowCode">流程定义编码</param>
    /// <param name="bizNo">业务单号</param>
    /// <param name="bizName">审批通知标题</param>
    /// <param name="logNote">工作流日志备注</param>
    /// <param name="bizUrl">业务页面路由路径，用于待办点击跳转（如 "/oa/expense"）</param>
    private async Task<Result> SubmitFlowAsync<T>(T info, string flowCode, string bizNo, string bizName, string logNote, string bizUrl = "") where T : FlowEntity, new()
    {
        // 1. 判断新增 or 编辑 → 查DB取现有记录或创建新记录
        T? model = await Database.QueryByIdAsync<T>(info.Id);
        // A missing record (null model) and any status other than "Verifing" or "Pass" are allowed
        // through, so drafts and returned requests can be submitted again; the check runs on the
        // stored status, not the client's copy.
        if (model?.BizStatus is "Verifing" or "Pass")
            return Result.Error("只有草稿或退回状态的单据才能提交");
        model = model ?? new T();

        // 2. 将前端数据回填到 model
        model.FillModel(info);
        // As in the save path, the company number always comes from the current user.
        model.CompNo = CurrentUser?.CompNo;

        // 3. 验证
        var validResult = model.ValidCommit(Context);
        if (!validResult.IsValid)
            return validResult;

        // 4. 查找已发布的流程定义
        var flowDef = await Database.QueryAsync<SysFlowDef>(f => f.Code == flowCode && f.Status == "Published");
        // If no published definition has this flow code, the fallback takes an enabled form
        // definition whose PageUrl equals bizUrl, then a published flow linked to that form. It is
        // skipped when bizUrl is blank.
        if (flowDef == null && !string.IsNullOrWhiteSpace(bizUrl))
        {
            // 备用匹配：按 FormDefId 关联到已发布的表单定义
            var formDef = await Database.QueryAsync<SysFormDef>(f => f.PageUrl == bizUrl && f.Status == "Enabled");
            if (formDef != null)
                flowDef = await Database.QueryAsync<SysFlowDef>(f => f.FormDefId == formDef.Id && f.Status == "Published");
        }
        if (flowDef == null)
            return Result.Error("流程未配置或未发布，请联系管理员");

        // 5. 查找流程第一个审批节点
        var nodes = await Database.QueryListAsync<SysFlowNode>(n => n.FlowDefId == flowDef.Id);
        // The approval node with the lowest OrderNo becomes the first step; nodes of any other
        // NodeType, such as start or end nodes, are ignored.
        var firstApprovalNode = nodes
            .Where(n => n.NodeType == "Approval")
            .OrderBy(n => n.OrderNo)
            .FirstOrDefault();
        if (firstApprovalNode == null)
            return Result.Error("流程未配置审批节点");

        // 6. 流程事务：保存业务数据、流程记录(SysFlow)、流程任务(SysFlowTask)、提交日志(SysFlowLog)
        var result = await Database.TransactionAsync("提交审批", async d =>
        {
            // The first save stores the business data before its status changes, so flow.BizId
            // below can use model.Id.
            await d.SaveAsync(model);

            // 更新业务状态 + 解析第一个节点审批人
            model.BizStatus = "Verifing";
            model.CurrStep = firstApprovalNode.NodeName;
            var assignees = await GetFlowAssigneesAsync(d, firstApprovalNode);
            // Throwing here, inside the transaction delegate, stops it before any flow row, task
            // or log entry is written for a node whose approver list resolves to nobody.
            if (assignees.Count == 0) throw new Exception($"审批节点【{firstApprovalNode.NodeName}】没有审批人");
            // Only the first resolved approver is recorded as CurrBy on the entity and the flow,
            // while every approver gets a task below; for example, role approvers resolving to
            // users A and B set CurrBy to A and create two tasks.
            model.CurrBy = assignees.FirstOrDefault().Id ?? "";
            await d.SaveAsync(model);

            var flow = await d.QueryAsync<SysFlow>(f => f.BizId == model.Id);
            // Reuses the draft flow created at save time when it exists, so one business record
            // keeps one SysFlow row; a new row takes the company and app from the current user.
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
            // The flow's applicant and apply time are reset to the submitting user and the current
            // time, replacing values from the draft.
            flow.ApplyBy = CurrentUser?.UserName;
            flow.ApplyTime = DateTime.Now;
            await d.SaveAsync(flow);

            foreach (var assignee in assignees)
            {
                // Each task starts as "Pending" and copies the flow name, business name and
                // applicant so that the to-do list can show them without joining to SysFlow.
                var task = new SysFlowTask
                {
                    FlowId = flow.Id,
                    NodeId = firstApprovalNode.Id,
                    NodeName = firstApprovalNode.NodeName,
                    AssigneeId = assignee.Id,
                    AssigneeName = assignee.Name,
                    Status = "Pending",
                    FlowName = flow.FlowName,
                    BizName = flow.BizName,
                    ApplyBy = flow.ApplyBy,
                    CompNo = CurrentUser?.CompNo,
                    AppId = CurrentUser?.AppId
                };
                await d.SaveAsync(task);
            }

            // The submission log is written last, inside the same transaction, against the flow's
            // Id.
            await d.AddFlowLogAsync(flow.Id, "提交", "提交", logNote);
        }, model);

        // 回写 model 的最新 ID 和 IsNew 状态到 info
        info.FillModel(model);
        info.IsNew = model.IsNew;

        return result;
    }

    /// <summary>
    /// 获取流程节点的审批人列表（返回用户名作为Id划分，兼容用姓名误存的情况）
    /// </summary>
    private async Task<List<(string Id, string Name)>> GetFlowAssigneesAsync(Database db, SysFlowNode? node)
    {
        // The result pairs a user name (or the user Id when there is no user name) with a display
        // name; an empty list means no approvers, which SubmitFlowAsync treats as an error.
        var result = new List<(string Id, string Name)>();
        if (node == null) return result;
        // ApproverIds is a comma-separated list with empty pieces removed, so "a,,b" yields two
        // entries; a null or empty value returns no approvers.
        var ids = node.ApproverIds?.Split(',', StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
        if (ids.Length == 0) return result;
        // For "Role", each listed role adds every user whose Role equals it. A user matching two
        // roles is added twice.
        if (node.ApproverType == "Role")
        {
            foreach (var roleId in ids)
            {
                var users = await db.QueryListAsync<Known.Entities.SysUser>(u => u.Role == roleId);
                foreach (var u in users)
                    result.Add((u.UserName ?? u.Id, u.Name ?? u.UserName));
            }
        }
        else if (node.ApproverType == "Dept")
        {
            foreach (var deptId in ids)
            {
                // Department membership is resolved by ApprovalService.GetDeptUsersAsync using the
                // same transaction's database handle.
                foreach (var u in await ApprovalService.GetDeptUsersAsync(db, deptId))
                    result.Add((u.UserName ?? u.Id, u.Name ?? u.UserName));
            }
        }
        else
        {
            // For any other ApproverType, each id is treated as a single user. ApproverNames is
            // read in parallel by index, so the third name pairs with the third id.
            var names = node.ApproverNames?.Split(',', StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
            for (int i = 0; i < ids.Length; i++)
            {
                var id = ids[i];
                // Lookup order is primary key, then user name, then the display name at the same
                // index; the first match wins.
                var user = await db.QueryByIdAsync<Known.Entities.SysUser>(id);
                // 兼容旧数据：ApproverIds 实际存储的是用户名而非主键ID
                if (user == null)
                    user = await db.QueryAsync<Known.Entities.SysUser>(u => u.UserName == id);
                // 兼容旧数据：ApproverIds 误存用户姓名
                if (user == null && i < names.Length)
                {
                    var nameVal = names[i];
                    user = await db.QueryAsync<Known.Entities.SysUser>(u => u.Name == nameVal);
                }
                // An id matching no user is still kept as an approver, using the raw id and the
                // parallel name, or the id again when no name exists. For example, ids "x,y" with
                // names "N" give ("y","y") for an unknown y.
                if (user != null)
                    result.Add((user.UserName ?? user.Id, user.Name ?? user.UserName));
                else
                    result.Add((ids[i], i < names.Length ? names[i] : ids[i]));
            }
        }
        return result;
    }

    #endregion
}
