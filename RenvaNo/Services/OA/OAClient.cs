/*
 * Typed HTTP client for the OA area, covering expense, trip, vehicle, seal, overtime, contract,
 * purchase, recruitment, meeting, payment and leave requests. Each call maps one method to one
 * "/OA/" endpoint. Every method is a one-line pass-through to the Http member inherited from
 * ClientBase, so serialization, addressing and error handling happen there, not here. Apart from
 * the injected HttpClient, the class keeps no state between calls.
 */
namespace RenvaNo.Services.OA;

/// <summary>
/// The attribute sets a scoped service lifetime. The primary constructor passes the injected
/// HttpClient straight to ClientBase, and the class declares no fields of its own.
/// </summary>
[Client(ServiceLifetime.Scoped)]
class OAClient(HttpClient http) : ClientBase(http), IOAService
{
    #region Expense
    /// <summary>
    /// Paged listing: the criteria object is passed whole to QueryAsync and comes back as a
    /// PagingResult of records. Every Query method in the class follows this shape, with only the
    /// endpoint and record type changing.
    /// </summary>
    public Task<PagingResult<ExpenseReimbursement>> QueryExpensesAsync(PagingCriteria criteria) => Http.QueryAsync<ExpenseReimbursement>("/OA/QueryExpenses", criteria);
    /// <summary>
    /// Single-record fetch: the id is placed in the query string by plain interpolation, so id "42"
    /// becomes "/OA/GetExpense?id=42". The response is read as one ExpenseReimbursement.
    /// </summary>
    public Task<ExpenseReimbursement> GetExpenseAsync(string id) => Http.GetAsync<ExpenseReimbursement>($"/OA/GetExpense?id={id}");
    /// <summary>
    /// Save, delete and submit each post a body and return only a Result, not the record that was
    /// sent.
    /// </summary>
    public Task<Result> SaveExpenseAsync(ExpenseReimbursement info) => Http.PostAsync("/OA/SaveExpense", info);
    /// <summary>
    /// Deletion posts the full list of records in one request, not just their ids. Whatever list
    /// the caller passes, including an empty one, is sent as it is.
    /// </summary>
    public Task<Result> DeleteExpensesAsync(List<ExpenseReimbursement> infos) => Http.PostAsync("/OA/DeleteExpenses", infos);
    /// <summary>
    /// Submit posts to its own endpoint, separate from save. The class does not chain the two, so
    /// each one is an independent request.
    /// </summary>
    public Task<Result> SubmitExpenseAsync(ExpenseReimbursement info) => Http.PostAsync("/OA/SubmitExpense", info);
    #endregion

    #region Trip
    /// <summary>
    /// Trip calls mirror the expense calls above and differ only in endpoint names and the
    /// BusinessTripRequest type.
    /// </summary>
    public Task<PagingResult<BusinessTripRequest>> QueryTripsAsync(PagingCriteria criteria) => Http.QueryAsync<BusinessTripRequest>("/OA/QueryTrips", criteria);
    public Task<BusinessTripRequest> GetTripAsync(string id) => Http.GetAsync<BusinessTripRequest>($"/OA/GetTrip?id={id}");
    public Task<Result> SaveTripAsync(BusinessTripRequest info) => Http.PostAsync("/OA/SaveTrip", info);
    public Task<Result> DeleteTripsAsync(List<BusinessTripRequest> infos) => Http.PostAsync("/OA/DeleteTrips", infos);
    public Task<Result> SubmitTripAsync(BusinessTripRequest info) => Http.PostAsync("/OA/SubmitTrip", info);
    #endregion

    #region Vehicle
    public Task<PagingResult<VehicleUsageRequest>> QueryVehiclesAsync(PagingCriteria criteria) => Http.QueryAsync<VehicleUsageRequest>("/OA/QueryVehicles", criteria);
    public Task<VehicleUsageRequest> GetVehicleAsync(string id) => Http.GetAsync<VehicleUsageRequest>($"/OA/GetVehicle?id={id}");
    public Task<Result> SaveVehicleAsync(VehicleUsageRequest info) => Http.PostAsync("/OA/SaveVehicle", info);
    public Task<Result> DeleteVehiclesAsync(List<VehicleUsageRequest> infos) => Http.PostAsync("/OA/DeleteVehicles", infos);
    public Task<Result> SubmitVehicleAsync(VehicleUsageRequest info) => Http.PostAsync("/OA/SubmitVehicle", info);
    #endregion

    #region Seal
    public Task<PagingResult<SealUsageRequest>> QuerySealsAsync(PagingCriteria criteria) => Http.QueryAsync<SealUsageRequest>("/OA/QuerySeals", criteria);
    public Task<SealUsageRequest> GetSealAsync(string id) => Http.GetAsync<SealUsageRequest>($"/OA/GetSeal?id={id}");
    public Task<Result> SaveSealAsync(SealUsageRequest info) => Http.PostAsync("/OA/SaveSeal", info);
    public Task<Result> DeleteSealsAsync(List<SealUsageRequest> infos) => Http.PostAsync("/OA/DeleteSeals", infos);
    public Task<Result> SubmitSealAsync(SealUsageRequest info) => Http.PostAsync("/OA/SubmitSeal", info);
    #endregion

    #region Overtime
    public Task<PagingResult<OvertimeRequest>> QueryOvertimesAsync(PagingCriteria criteria) => Http.QueryAsync<OvertimeRequest>("/OA/QueryOvertimes", criteria);
    public Task<OvertimeRequest> GetOvertimeAsync(string id) => Http.GetAsync<OvertimeRequest>($"/OA/GetOvertime?id={id}");
    public Task<Result> SaveOvertimeAsync(OvertimeRequest info) => Http.PostAsync("/OA/SaveOvertime", info);
    public Task<Result> DeleteOvertimesAsync(List<OvertimeRequest> infos) => Http.PostAsync("/OA/DeleteOvertimes", infos);
    public Task<Result> SubmitOvertimeAsync(OvertimeRequest info) => Http.PostAsync("/OA/SubmitOvertime", info);
    #endregion

    #region Contract
    public Task<PagingResult<ContractSigningRequest>> QueryContractsAsync(PagingCriteria criteria) => Http.QueryAsync<ContractSigningRequest>("/OA/QueryContracts", criteria);
    public Task<ContractSigningRequest> GetContractAsync(string id) => Http.GetAsync<ContractSigningRequest>($"/OA/GetContract?id={id}");
    public Task<Result> SaveContractAsync(ContractSigningRequest info) => Http.PostAsync("/OA/SaveContract", info);
    public Task<Result> DeleteContractsAsync(List<ContractSigningRequest> infos) => Http.PostAsync("/OA/DeleteContracts", infos);
    public Task<Result> SubmitContractAsync(ContractSigningRequest info) => Http.PostAsync("/OA/SubmitContract", info);
    #endregion

    #region Purchase
    /// <summary>
    /// Endpoint paths are literal strings. Renaming a method does not change its path, and any path
    /// edit has to match the server route on its own.
    /// </summary>
    public Task<PagingResult<PurchaseRequest>> QueryPurchasesAsync(PagingCriteria criteria) => Http.QueryAsync<PurchaseRequest>("/OA/QueryPurchases", criteria);
    public Task<PurchaseRequest> GetPurchaseAsync(string id) => Http.GetAsync<PurchaseRequest>($"/OA/GetPurchase?id={id}");
    public Task<Result> SavePurchaseAsync(PurchaseRequest info) => Http.PostAsync("/OA/SavePurchase", info);
    public Task<Result> DeletePurchasesAsync(List<PurchaseRequest> infos) => Http.PostAsync("/OA/DeletePurchases", infos);
    public Task<Result> SubmitPurchaseAsync(PurchaseRequest info) => Http.PostAsync("/OA/SubmitPurchase", info);
    #endregion

    #region Recruitment
    public Task<PagingResult<RecruitmentRequest>> QueryRecruitmentsAsync(PagingCriteria criteria) => Http.QueryAsync<RecruitmentRequest>("/OA/QueryRecruitments", criteria);
    public Task<RecruitmentRequest> GetRecruitmentAsync(string id) => Http.GetAsync<RecruitmentRequest>($"/OA/GetRecruitment?id={id}");
    public Task<Result> SaveRecruitmentAsync(RecruitmentRequest info) => Http.PostAsync("/OA/SaveRecruitment", info);
    public Task<Result> DeleteRecruitmentsAsync(List<RecruitmentRequest> infos) => Http.PostAsync("/OA/DeleteRecruitments", infos);
    public Task<Result> SubmitRecruitmentAsync(RecruitmentRequest info) => Http.PostAsync("/OA/SubmitRecruitment", info);
    #endregion

    #region Meeting
    public Task<PagingResult<MeetingRequest>> QueryMeetingsAsync(PagingCriteria criteria) => Http.QueryAsync<MeetingRequest>("/OA/QueryMeetings", criteria);
    public Task<MeetingRequest> GetMeetingAsync(string id) => Http.GetAsync<MeetingRequest>($"/OA/GetMeeting?id={id}");
    public Task<Result> SaveMeetingAsync(MeetingRequest info) => Http.PostAsync("/OA/SaveMeeting", info);
    public Task<Result> DeleteMeetingsAsync(List<MeetingRequest> infos) => Http.PostAsync("/OA/DeleteMeetings", infos);
    public Task<Result> SubmitMeetingAsync(MeetingRequest info) => Http.PostAsync("/OA/SubmitMeeting", info);
    #endregion

    #region Payment
    /// <summary>
    /// Payment stops at delete: no submit call is declared for it in this class, unlike every other
    /// region.
    /// </summary>
    public Task<PagingResult<PaymentRequest>> QueryPaymentsAsync(PagingCriteria criteria) => Http.QueryAsync<PaymentRequest>("/OA/QueryPayments", criteria);
    public Task<PaymentRequest> GetPaymentAsync(string id) => Http.GetAsync<PaymentRequest>($"/OA/GetPayment?id={id}");
    public Task<Result> SavePaymentAsync(PaymentRequest info) => Http.PostAsync("/OA/SavePayment", info);
    public Task<Result> DeletePaymentsAsync(List<PaymentRequest> infos) => Http.PostAsync("/OA/DeletePayments", infos);
    #endregion

    #region LeaveRequest
    /// <summary>
    /// Leave requests follow the full five-call pattern, but their endpoint names use
    /// "LeaveRequest" and "LeaveRequests" rather than a short noun like the other regions.
    /// </summary>
    public Task<PagingResult<LeaveRequest>> QueryLeaveRequestsAsync(PagingCriteria criteria) => Http.QueryAsync<LeaveRequest>("/OA/QueryLeaveRequests", criteria);
    public Task<LeaveRequest> GetLeaveRequestAsync(string id) => Http.GetAsync<LeaveRequest>($"/OA/GetLeaveRequest?id={id}");
    public Task<Result> SaveLeaveRequestAsync(LeaveRequest info) => Http.PostAsync("/OA/SaveLeaveRequest", info);
    public Task<Result> DeleteLeaveRequestsAsync(List<LeaveRequest> infos) => Http.PostAsync("/OA/DeleteLeaveRequests", infos);
    /// <summary>
    /// Like the other submit calls, this one returns only a Result.
    /// </summary>
    public Task<Result> SubmitLeaveRequestAsync(LeaveRequest info) => Http.PostAsync("/OA/SubmitLeaveRequest", info);
    #endregion
}
