/*
 * HTTP client side of IFinanceService. Each method forwards to a matching /Finance/ endpoint
 * through the Http helper inherited from ClientBase and returns that result unchanged. Paged
 * queries send PagingCriteria through QueryAsync, and changes post the entity or list and get back
 * a Result. Lookups use GetAsync, with simple arguments placed in the query string. The class
 * keeps no state of its own beyond the HttpClient passed to its base.
 */
using Finance.Entities;

namespace Finance.Services;

/// <summary>
/// The HttpClient from the primary constructor goes straight to ClientBase, and no field is kept
/// here.
/// </summary>
[Client]
class FinanceClient(HttpClient http) : ClientBase(http), IFinanceService
{
    // Account
    public Task<PagingResult<FinAccount>> QueryAccountsAsync(PagingCriteria criteria) => Http.QueryAsync<FinAccount>("/Finance/QueryAccounts", criteria);
    public Task<Result> SaveAccountAsync(FinAccount info) => Http.PostAsync("/Finance/SaveAccount", info);
    /// <summary>
    /// Deletes send the whole selected entity list, not only the ids.
    /// </summary>
    public Task<Result> DeleteAccountsAsync(List<FinAccount> infos) => Http.PostAsync("/Finance/DeleteAccounts", infos);
    public Task<List<AccountTreeItem>> GetAccountTreeAsync() => Http.GetAsync<List<AccountTreeItem>>("/Finance/GetAccountTree");
    public Task<List<FinAccount>> GetAccountSelectsAsync() => Http.GetAsync<List<FinAccount>>("/Finance/GetAccountSelects");
    public Task<List<FinAccount>> GetAccountsAsync() => Http.GetAsync<List<FinAccount>>("/Finance/GetAccounts");

    // Period
    public Task<PagingResult<FinPeriod>> QueryPeriodsAsync(PagingCriteria criteria) => Http.QueryAsync<FinPeriod>("/Finance/QueryPeriods", criteria);
    public Task<Result> SavePeriodAsync(FinPeriod info) => Http.PostAsync("/Finance/SavePeriod", info);
    public Task<Result> OpenPeriodAsync(FinPeriod info) => Http.PostAsync("/Finance/OpenPeriod", info);

    // VoucherType
    public Task<PagingResult<FinVoucherType>> QueryVoucherTypesAsync(PagingCriteria criteria) => Http.QueryAsync<FinVoucherType>("/Finance/QueryVoucherTypes", criteria);
    public Task<Result> SaveVoucherTypeAsync(FinVoucherType info) => Http.PostAsync("/Finance/SaveVoucherType", info);
    public Task<Result> DeleteVoucherTypesAsync(List<FinVoucherType> infos) => Http.PostAsync("/Finance/DeleteVoucherTypes", infos);

    // Ledger
    public Task<PagingResult<FinBalance>> QueryGeneralLedgerAsync(PagingCriteria criteria) => Http.QueryAsync<FinBalance>("/Finance/QueryGeneralLedger", criteria);
    /// <summary>
    /// The detail and chronological ledgers both page over voucher entries and differ only by
    /// endpoint here.
    /// </summary>
    public Task<PagingResult<FinVoucherEntry>> QueryDetailLedgerAsync(PagingCriteria criteria) => Http.QueryAsync<FinVoucherEntry>("/Finance/QueryDetailLedger", criteria);
    public Task<PagingResult<FinVoucherEntry>> QueryChronologicalLedgerAsync(PagingCriteria criteria) => Http.QueryAsync<FinVoucherEntry>("/Finance/QueryChronologicalLedger", criteria);
    /// <summary>
    /// Year and month are formatted into the query string. parentAccountId is appended as given, so
    /// a null becomes an empty value.
    /// </summary>
    public Task<MultiColumnResult> GetMultiColumnDataAsync(int year, int month, string parentAccountId) => Http.GetAsync<MultiColumnResult>($"/Finance/GetMultiColumnData?year={year}&month={month}&parentAccountId={parentAccountId}");

    /// <summary>
    /// The cash journal returns a plain list for one month, with no paging.
    /// </summary>
    public Task<List<CashJournalItem>> GetCashJournalAsync(int year, int month) => Http.GetAsync<List<CashJournalItem>>($"/Finance/GetCashJournal?year={year}&month={month}");

    // Voucher
    public Task<PagingResult<FinVoucher>> QueryVouchersAsync(PagingCriteria criteria) => Http.QueryAsync<FinVoucher>("/Finance/QueryVouchers", criteria);
    /// <summary>
    /// The result is declared nullable, so callers must handle a missing voucher.
    /// </summary>
    public Task<FinVoucher?> GetVoucherAsync(string id) => Http.GetAsync<FinVoucher?>("/Finance/GetVoucher?id=" + id);
    public Task<Result> SaveVoucherAsync(FinVoucher info) => Http.PostAsync("/Finance/SaveVoucher", info);
    /// <summary>
    /// Sends the voucher wrapped in UploadInfo rather than on its own.
    /// </summary>
    public Task<Result> SaveVoucherFileAsync(UploadInfo<FinVoucher> info) => Http.PostAsync("/Finance/SaveVoucherFile", info);
    public Task<Result> DeleteVouchersAsync(List<FinVoucher> infos) => Http.PostAsync("/Finance/DeleteVouchers", infos);
    /// <summary>
    /// Approve and unapprove post the full voucher to separate endpoints, and the outcome comes
    /// back only as a Result.
    /// </summary>
    public Task<Result> ApproveVoucherAsync(FinVoucher info) => Http.PostAsync("/Finance/ApproveVoucher", info);
    public Task<Result> UnApproveVoucherAsync(FinVoucher info) => Http.PostAsync("/Finance/UnApproveVoucher", info);

    public Task<List<FinVoucherType>> GetVoucherTypesAsync() => Http.GetAsync<List<FinVoucherType>>("/Finance/GetVoucherTypes");
    /// <summary>
    /// The return type is not nullable here, unlike GetVoucherAsync.
    /// </summary>
    public Task<FinPeriod> GetOpenPeriodAsync() => Http.GetAsync<FinPeriod>("/Finance/GetOpenPeriod");

    public Task<PagingResult<TrialBalanceItem>> QueryTrialBalanceAsync(PagingCriteria criteria) => Http.QueryAsync<TrialBalanceItem>("/Finance/QueryTrialBalance", criteria);
    /// <summary>
    /// Report methods take only a year and a month and return unpaged lists of report rows.
    /// </summary>
    public Task<List<BalanceSheetItem>> GetBalanceSheetAsync(int year, int month) => Http.GetAsync<List<BalanceSheetItem>>($"/Finance/GetBalanceSheet?year={year}&month={month}");
    public Task<List<IncomeSheetItem>> GetIncomeSheetAsync(int year, int month) => Http.GetAsync<List<IncomeSheetItem>>($"/Finance/GetIncomeSheet?year={year}&month={month}");
    public Task<List<CashFlowStatementItem>> GetCashFlowAsync(int year, int month) => Http.GetAsync<List<CashFlowStatementItem>>($"/Finance/GetCashFlow?year={year}&month={month}");

    /// <summary>
    /// Period-end actions post the chosen period, and closing, reopening and profit-and-loss
    /// transfer each go to their own endpoint.
    /// </summary>
    public Task<Result> PeriodClosingAsync(FinPeriod info) => Http.PostAsync("/Finance/PeriodClosing", info);
    public Task<Result> PeriodReopenAsync(FinPeriod info) => Http.PostAsync("/Finance/PeriodReopen", info);
    public Task<Result> TransferProfitLossAsync(FinPeriod info) => Http.PostAsync("/Finance/TransferProfitLoss", info);

    /// <summary>
    /// The anonymous object's property names come from the variable names, so the body carries
    /// items, date and typeId fields.
    /// </summary>
    public Task<Result> ImportVouchersAsync(List<Entities.VoucherImportItem> items, DateTime date, string typeId) => Http.PostAsync("/Finance/ImportVouchers", new { items, date, typeId });
}
