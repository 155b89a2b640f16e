/*
 * Declares the async service contract for the office request types, each grouped with the same
 * shape: a paged query, a lookup by id, a save, a batch delete and, for most types, a submit
 * returning a Result. Entity types come from RenvaNo.Entities.OA, while the paging and result
 * types come from Known. An implementation is expected to give every request type the same
 * behaviour for each operation, so callers can treat the groups interchangeably.
 */
using Known;
using Known.WorkFlows;
using RenvaNo.Entities.OA;

namespace RenvaNo.Services.OA;

/// <summary>
/// OA业务服务接口。
/// 处理各类OA业务申请的CRUD及提交审批逻辑。
/// </summary>
public interface IOAService : IService
{
    #region 费用报销
    /// <summary>
    /// Returns one page of expense claims for the given criteria, wrapped in a PagingResult.
    /// </summary>
    Task<PagingResult<ExpenseReimbursement>> QueryExpensesAsync(PagingCriteria criteria);
    /// <summary>
    /// Both the id and the returned entity are nullable, so callers must handle a null result.
    /// </summary>
    Task<ExpenseReimbursement?> GetExpenseAsync(string? id);
    Task<Result> SaveExpenseAsync(ExpenseReimbursement info);
    /// <summary>
    /// Takes a list so several records can be removed in one call, and a single Result reports on
    /// the whole batch.
    /// </summary>
    Task<Result> DeleteExpensesAsync(List<ExpenseReimbursement> infos);
    /// <summary>
    /// Submitting is a separate call from saving, and it takes the whole entity rather than an id.
    /// </summary>
    Task<Result> SubmitExpenseAsync(ExpenseReimbursement info);
    #endregion

    #region 出差申请
    Task<PagingResult<BusinessTripRequest>> QueryTripsAsync(PagingCriteria criteria);
    Task<BusinessTripRequest?> GetTripAsync(string? id);
    Task<Result> SaveTripAsync(BusinessTripRequest info);
    Task<Result> DeleteTripsAsync(List<BusinessTripRequest> infos);
    /// <summary>
    /// Follows the same shape as the expense methods, working on trip entities.
    /// </summary>
    Task<Result> SubmitTripAsync(BusinessTripRequest info);
    #endregion

    #region 用车申请
    Task<PagingResult<VehicleUsageRequest>> QueryVehiclesAsync(PagingCriteria criteria);
    Task<VehicleUsageRequest?> GetVehicleAsync(string? id);
    Task<Result> SaveVehicleAsync(VehicleUsageRequest info);
    Task<Result> DeleteVehiclesAsync(List<VehicleUsageRequest> infos);
    Task<Result> SubmitVehicleAsync(VehicleUsageRequest info);
    #endregion

    #region 公章/证照使用申请
    /// <summary>
    /// Seal and licence usage requests share one entity type and one set of methods.
    /// </summary>
    Task<PagingResult<SealUsageRequest>> QuerySealsAsync(PagingCriteria criteria);
    Task<SealUsageRequest?> GetSealAsync(string? id);
    Task<Result> SaveSealAsync(SealUsageRequest info);
    Task<Result> DeleteSealsAsync(List<SealUsageRequest> infos);
    Task<Result> SubmitSealAsync(SealUsageRequest info);
    #endregion

    #region 加班申请
    Task<PagingResult<OvertimeRequest>> QueryOvertimesAsync(PagingCriteria criteria);
    Task<OvertimeRequest?> GetOvertimeAsync(string? id);
    Task<Result> SaveOvertimeAsync(OvertimeRequest info);
    Task<Result> DeleteOvertimesAsync(List<OvertimeRequest> infos);
    Task<Result> SubmitOvertimeAsync(OvertimeRequest info);
    #endregion

    #region 合同签署
    /// <summary>
    /// Contract signing requests follow the same query, get, save, delete and submit pattern.
    /// </summary>
    Task<PagingResult<ContractSigningRequest>> QueryContractsAsync(PagingCriteria criteria);
    Task<ContractSigningRequest?> GetContractAsync(string? id);
    Task<Result> SaveContractAsync(ContractSigningRequest info);
    Task<Result> DeleteContractsAsync(List<ContractSigningRequest> infos);
    Task<Result> SubmitContractAsync(ContractSigningRequest info);
    #endregion

    #region 采购申请
    Task<PagingResult<PurchaseRequest>> QueryPurchasesAsync(PagingCriteria criteria);
    Task<PurchaseRequest?> GetPurchaseAsync(string? id);
    Task<Result> SavePurchaseAsync(PurchaseRequest info);
    Task<Result> DeletePurchasesAsync(List<PurchaseRequest> infos);
    Task<Result> SubmitPurchaseAsync(PurchaseRequest info);
    #endregion

    #region 招聘需求申请
    /// <summary>
    /// Recruitment requests use the same paged query contract as the other types.
    /// </summary>
    Task<PagingResult<RecruitmentRequest>> QueryRecruitmentsAsync(PagingCriteria criteria);
    Task<RecruitmentRequest?> GetRecruitmentAsync(string? id);
    Task<Result> SaveRecruitmentAsync(RecruitmentRequest info);
    Task<Result> DeleteRecruitmentsAsync(List<RecruitmentRequest> infos);
    Task<Result> SubmitRecruitmentAsync(RecruitmentRequest info);
    #endregion

    #region 会议室预约
    /// <summary>
    /// Meeting room bookings are modelled as requests with the same lifecycle methods as the other
    /// types.
    /// </summary>
    Task<PagingResult<MeetingRequest>> QueryMeetingsAsync(PagingCriteria criteria);
    Task<MeetingRequest?> GetMeetingAsync(string? id);
    Task<Result> SaveMeetingAsync(MeetingRequest info);
    Task<Result> DeleteMeetingsAsync(List<MeetingRequest> infos);
    Task<Result> SubmitMeetingAsync(MeetingRequest info);
    #endregion

    #region 付款申请
    Task<PagingResult<PaymentRequest>> QueryPaymentsAsync(PagingCriteria criteria);
    Task<PaymentRequest?> GetPaymentAsync(string? id);
    Task<Result> SavePaymentAsync(PaymentRequest info);
    Task<Result> DeletePaymentsAsync(List<PaymentRequest> infos);
    #endregion

    #region 请假申请
    /// <summary>
    /// These method names carry the full LeaveRequest suffix but expose the same five operations as
    /// the other groups.
    /// </summary>
    Task<PagingResult<LeaveRequest>> QueryLeaveRequestsAsync(PagingCriteria criteria);
    Task<LeaveRequest?> GetLeaveRequestAsync(string? id);
    Task<Result> SaveLeaveRequestAsync(LeaveRequest info);
    Task<Result> DeleteLeaveRequestsAsync(List<LeaveRequest> infos);
    /// <summary>
    /// Submits a leave request with the full entity, like the other submit methods.
    /// </summary>
    Task<Result> SubmitLeaveRequestAsync(LeaveRequest info);
    #endregion
}
