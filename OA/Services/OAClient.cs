/*
 * Forwards every IOAService call for office workflow forms over HTTP, through the HttpClient
 * passed to ClientBase, with one thin method per call and no local state or logic. Each form type
 * (expense, trip, vehicle, seal, overtime, contract, purchase, recruitment, meeting, payment,
 * leave) gets a paged query, a get by id, a save, a batch delete and, except payments, a submit.
 * Queries go through QueryAsync with the caller's PagingCriteria. Reads go through GetAsync with
 * the id in the query string. Writes go through PostAsync with the entity or list as the body.
 * Every route starts with /OA, so the receiving side must expose exactly these route strings.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Known;
using Known.Extensions;
using OA.Entities;

namespace OA.Services;

/// <summary>
/// OA服务客户端实现。
/// </summary>
[Client(ServiceLifetime.Scoped)]
class OAClient(HttpClient http) : ClientBase(http), IOAService
{
    #region 费用报销
    /// <summary>
    /// Passes the caller's criteria unchanged to QueryAsync. Nothing is filtered, sorted or paged
    /// in this method, so the returned PagingResult reflects only what the /OA/QueryExpenses
    /// endpoint sends back.
    /// </summary>
    public Task<PagingResult<ExpenseReimbursement>> QueryExpensesAsync(PagingCriteria criteria) =>
        Http.QueryAsync<ExpenseReimbursement>("/OA/QueryExpenses", criteria);

    /// <summary>
    /// The id is interpolated straight into the query string. The result type is nullable, so
    /// callers must handle the case where no record comes back.
    /// </summary>
    public Task<ExpenseReimbursement?> GetExpenseAsync(string id) =>
        Http.GetAsync<ExpenseReimbursement>($"/OA/GetExpense?id={id}");

    /// <summary>
    /// Save and Submit post the same entity type to different routes. This class neither checks nor
    /// changes the entity before sending it, so any validation happens elsewhere.
    /// </summary>
    public Task<Result> SaveExpenseAsync(ExpenseReimbursement info) =>
        Http.PostAsync("/OA/SaveExpense", info);

    /// <summary>
    /// Deletes in batch by posting the whole list of entities as the body, not just their ids, so
    /// the list must contain full entities that can be serialized.
    /// </summary>
    public Task<Result> DeleteExpensesAsync(List<ExpenseReimbursement> infos) =>
        Http.PostAsync("/OA/DeleteExpenses", infos);

    /// <summary>
    /// Only the route differs from SaveExpenseAsync. Choosing this method instead of Save is what
    /// selects the submit endpoint for the same data.
    /// </summary>
    public Task<Result> SubmitExpenseAsync(ExpenseReimbursement info) =>
        Http.PostAsync("/OA/SubmitExpense", info);
    #endregion

    #region 出差申请
    /// <summary>
    /// Business trips follow the same five-call pattern as expenses, using the /OA/…Trip(s) routes.
    /// </summary>
    public Task<PagingResult<BusinessTripRequest>> QueryTripsAsync(PagingCriteria criteria) =>
        Http.QueryAsync<BusinessTripRequest>("/OA/QueryTrips", criteria);

    public Task<BusinessTripRequest?> GetTripAsync(string id) =>
        Http.GetAsync<BusinessTripRequest>($"/OA/GetTrip?id={id}");

    public Task<Result> SaveTripAsync(BusinessTripRequest info) =>
        Http.PostAsync("/OA/SaveTrip", info);

    /// <summary>
    /// The list is posted as one request body, so one call covers every selected trip.
    /// </summary>
    public Task<Result> DeleteTripsAsync(List<BusinessTripRequest> infos) =>
        Http.PostAsync("/OA/DeleteTrips", infos);

    public Task<Result> SubmitTripAsync(BusinessTripRequest info) =>
        Http.PostAsync("/OA/SubmitTrip", info);
    #endregion

    #region 用车申请
    /// <summary>
    /// Vehicle requests use /OA/…Vehicle(s) routes, built in the same way as the other forms.
    /// </summary>
    public Task<PagingResult<VehicleUsageRequest>> QueryVehiclesAsync(PagingCriteria criteria) =>
        Http.QueryAsync<VehicleUsageRequest>("/OA/QueryVehicles", criteria);

    public Task<VehicleUsageRequest?> GetVehicleAsync(string id) =>
        Http.GetAsync<VehicleUsageRequest>($"/OA/GetVehicle?id={id}");

    public Task<Result> SaveVehicleAsync(VehicleUsageRequest info) =>
        Http.PostAsync("/OA/SaveVehicle", info);

    public Task<Result> DeleteVehiclesAsync(List<VehicleUsageRequest> infos) =>
        Http.PostAsync("/OA/DeleteVehicles", infos);

    public Task<Result> SubmitVehicleAsync(VehicleUsageRequest info) =>
        Http.PostAsync("/OA/SubmitVehicle", info);
    #endregion

    #region 印章申请
    /// <summary>
    /// Seal requests repeat the pattern under /OA/…Seal(s).
    /// </summary>
    public Task<PagingResult<SealUsageRequest>> QuerySealsAsync(PagingCriteria criteria) =>
        Http.QueryAsync<SealUsageRequest>("/OA/QuerySeals", criteria);

    public Task<SealUsageRequest?> GetSealAsync(string id) =>
        Http.GetAsync<SealUsageRequest>($"/OA/GetSeal?id={id}");

    public Task<Result> SaveSealAsync(SealUsageRequest info) =>
        Http.PostAsync("/OA/SaveSeal", info);

    public Task<Result> DeleteSealsAsync(List<SealUsageRequest> infos) =>
        Http.PostAsync("/OA/DeleteSeals", infos);

    public Task<Result> SubmitSealAsync(SealUsageRequest info) =>
        Http.PostAsync("/OA/SubmitSeal", info);
    #endregion

    #region 加班申请
    /// <summary>
    /// Overtime requests use /OA/…Overtime(s) routes, with GetAsync reading a single record by id.
    /// </summary>
    public Task<PagingResult<OvertimeRequest>> QueryOvertimesAsync(PagingCriteria criteria) =>
        Http.QueryAsync<OvertimeRequest>("/OA/QueryOvertimes", criteria);

    public Task<OvertimeRequest?> GetOvertimeAsync(string id) =>
        Http.GetAsync<OvertimeRequest>($"/OA/GetOvertime?id={id}");

    public Task<Result> SaveOvertimeAsync(OvertimeRequest info) =>
        Http.PostAsync("/OA/SaveOvertime", info);

    public Task<Result> DeleteOvertimesAsync(List<OvertimeRequest> infos) =>
        Http.PostAsync("/OA/DeleteOvertimes", infos);

    public Task<Result> SubmitOvertimeAsync(OvertimeRequest info) =>
        Http.PostAsync("/OA/SubmitOvertime", info);
    #endregion
    #region 合同签订
    /// <summary>
    /// Contract signing requests map to /OA/…Contract(s) routes.
    /// </summary>
    public Task<PagingResult<ContractSigningRequest>> QueryContractsAsync(PagingCriteria criteria) =>
        Http.QueryAsync<ContractSigningRequest>("/OA/QueryContracts", criteria);

    public Task<ContractSigningRequest?> GetContractAsync(string id) =>
        Http.GetAsync<ContractSigningRequest>($"/OA/GetContract?id={id}");

    public Task<Result> SaveContractAsync(ContractSigningRequest info) =>
        Http.PostAsync("/OA/SaveContract", info);

    public Task<Result> DeleteContractsAsync(List<ContractSigningRequest> infos) =>
        Http.PostAsync("/OA/DeleteContracts", infos);

    public Task<Result> SubmitContractAsync(ContractSigningRequest info) =>
        Http.PostAsync("/OA/SubmitContract", info);
    #endregion

    #region 采购申请
    /// <summary>
    /// Purchase requests map to /OA/…Purchase(s) routes, posting whole entities for save, delete
    /// and submit.
    /// </summary>
    public Task<PagingResult<PurchaseRequest>> QueryPurchasesAsync(PagingCriteria criteria) =>
        Http.QueryAsync<PurchaseRequest>("/OA/QueryPurchases", criteria);

    public Task<PurchaseRequest?> GetPurchaseAsync(string id) =>
        Http.GetAsync<PurchaseRequest>($"/OA/GetPurchase?id={id}");

    public Task<Result> SavePurchaseAsync(PurchaseRequest info) =>
        Http.PostAsync("/OA/SavePurchase", info);

    public Task<Result> DeletePurchasesAsync(List<PurchaseRequest> infos) =>
        Http.PostAsync("/OA/DeletePurchases", infos);

    public Task<Result> SubmitPurchaseAsync(PurchaseRequest info) =>
        Http.PostAsync("/OA/SubmitPurchase", info);
    #endregion
    #region 人员申请
    /// <summary>
    /// Recruitment requests map to /OA/…Recruitment(s) routes.
    /// </summary>
    public Task<PagingResult<RecruitmentRequest>> QueryRecruitmentsAsync(PagingCriteria criteria) =>
        Http.QueryAsync<RecruitmentRequest>("/OA/QueryRecruitments", criteria);

    public Task<RecruitmentRequest?> GetRecruitmentAsync(string id) =>
        Http.GetAsync<RecruitmentRequest>($"/OA/GetRecruitment?id={id}");

    public Task<Result> SaveRecruitmentAsync(RecruitmentRequest info) =>
        Http.PostAsync("/OA/SaveRecruitment", info);

    public Task<Result> DeleteRecruitmentsAsync(List<RecruitmentRequest> infos) =>
        Http.PostAsync("/OA/DeleteRecruitments", infos);

    public Task<Result> SubmitRecruitmentAsync(RecruitmentRequest info) =>
        Http.PostAsync("/OA/SubmitRecruitment", info);
    #endregion
    #region 会议申请
    /// <summary>
    /// Meeting requests map to /OA/…Meeting(s) routes.
    /// </summary>
    public Task<PagingResult<MeetingRequest>> QueryMeetingsAsync(PagingCriteria criteria) =>
        Http.QueryAsync<MeetingRequest>("/OA/QueryMeetings", criteria);

    public Task<MeetingRequest?> GetMeetingAsync(string id) =>
        Http.GetAsync<MeetingRequest>($"/OA/GetMeeting?id={id}");

    public Task<Result> SaveMeetingAsync(MeetingRequest info) =>
        Http.PostAsync("/OA/SaveMeeting", info);

    public Task<Result> DeleteMeetingsAsync(List<MeetingRequest> infos) =>
        Http.PostAsync("/OA/DeleteMeetings", infos);

    public Task<Result> SubmitMeetingAsync(MeetingRequest info) =>
        Http.PostAsync("/OA/SubmitMeeting", info);
    #endregion
    #region 付款申请
    /// <summary>
    /// Payment requests have query, get, save and delete calls here. No submit call is defined for
    /// this form type.
    /// </summary>
    public Task<PagingResult<PaymentRequest>> QueryPaymentsAsync(PagingCriteria criteria) =>
        Http.QueryAsync<PaymentRequest>("/OA/QueryPayments", criteria);

    public Task<PaymentRequest?> GetPaymentAsync(string id) =>
        Http.GetAsync<PaymentRequest>($"/OA/GetPayment?id={id}");

    public Task<Result> SavePaymentAsync(PaymentRequest info) =>
        Http.PostAsync("/OA/SavePayment", info);

    /// <summary>
    /// This is the last payment call, so a payment is only saved or deleted through this client.
    /// </summary>
    public Task<Result> DeletePaymentsAsync(List<PaymentRequest> infos) =>
        Http.PostAsync("/OA/DeletePayments", infos);
    #endregion
    #region 请假申请
    /// <summary>
    /// Leave routes keep the full type name, for example /OA/QueryLeaveRequests, rather than the
    /// short form used by the other regions. Callers and the server must match this spelling.
    /// </summary>
    public Task<PagingResult<LeaveRequest>> QueryLeaveRequestsAsync(PagingCriteria criteria) =>
        Http.QueryAsync<LeaveRequest>("/OA/QueryLeaveRequests", criteria);

    public Task<LeaveRequest?> GetLeaveRequestAsync(string id) =>
        Http.GetAsync<LeaveRequest>($"/OA/GetLeaveRequest?id={id}");

    public Task<Result> SaveLeaveRequestAsync(LeaveRequest info) =>
        Http.PostAsync("/OA/SaveLeaveRequest", info);

    /// <summary>
    /// As with the other forms, the complete LeaveRequest objects are sent for deletion.
    /// </summary>
    public Task<Result> DeleteLeaveRequestsAsync(List<LeaveRequest> infos) =>
        Http.PostAsync("/OA/DeleteLeaveRequests", infos);

    /// <summary>
    /// Posts the leave request to the submit route. This is the final member of the client.
    /// </summary>
    public Task<Result> SubmitLeaveRequestAsync(LeaveRequest info) =>
        Http.PostAsync("/OA/SubmitLeaveRequest", info);
    #endregion
}
