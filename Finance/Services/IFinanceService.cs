using Known.Extensions;

namespace Finance.Services;

/// <summary>
/// 会计核算服务接口
/// </summary>
public interface IFinanceService : IService
{
    /// <summary>
    /// 分页查询会计科目
    /// </summary>
    /// <param name="criteria">分页查询条件，Filter 为 <see cref="FinAccount"/> 查询条件</param>
    /// <returns>会计科目列表</returns>
    Task<PagingResult<FinAccount>> QueryAccountsAsync(PagingCriteria criteria);
    /// <summary>
    /// 保存会计科目
    /// </summary>
    /// <param name="info">会计科目实体</param>
    /// <returns>保存结果</returns>
    Task<Result> SaveAccountAsync(FinAccount info);
    /// <summary>
    /// 批量删除会计科目
    /// </summary>
    /// <param name="infos">待删除科目列表</param>
    /// <returns>删除结果</returns>
    Task<Result> DeleteAccountsAsync(List<FinAccount> infos);
    /// <summary>
    /// 获取会计科目树
    /// </summary>
    /// <returns>科目树节点列表</returns>
    Task<List<AccountTreeItem>> GetAccountTreeAsync();
    /// <summary>
    /// 获取会计科目选择列表
    /// </summary>
    /// <returns>会计科目列表</returns>
    Task<List<FinAccount>> GetAccountSelectsAsync();
    /// <summary>
    /// 获取会计科目列表
    /// </summary>
    /// <returns>会计科目列表</returns>
    Task<List<FinAccount>> GetAccountsAsync();
    /// <summary>
    /// 分页查询会计期间
    /// </summary>
    /// <param name="criteria">分页查询条件</param>
    /// <returns>会计期间列表</returns>
    Task<PagingResult<FinPeriod>> QueryPeriodsAsync(PagingCriteria criteria);
    /// <summary>
    /// 保存会计期间
    /// </summary>
    /// <param name="info">会计期间实体</param>
    /// <returns>保存结果</returns>
    Task<Result> SavePeriodAsync(FinPeriod info);
    /// <summary>
    /// 开启会计期间
    /// </summary>
    /// <param name="info">目标期间</param>
    /// <returns>开启结果</returns>
    Task<Result> OpenPeriodAsync(FinPeriod info);
    /// <summary>
    /// 分页查询凭证类型
    /// </summary>
    /// <param name="criteria">分页查询条件</param>
    /// <returns>凭证类型列表</returns>
    Task<PagingResult<FinVoucherType>> QueryVoucherTypesAsync(PagingCriteria criteria);
    /// <summary>
    /// 保存凭证类型
    /// </summary>
    /// <param name="info">凭证类型实体</param>
    /// <returns>保存结果</returns>
    Task<Result> SaveVoucherTypeAsync(FinVoucherType info);
    /// <summary>
    /// 批量删除凭证类型
    /// </summary>
    /// <param name="infos">待删除凭证类型列表</param>
    /// <returns>删除结果</returns>
    Task<Result> DeleteVoucherTypesAsync(List<FinVoucherType> infos);
    /// <summary>
    /// 分页查询总账（Filter 为 FinBalance 查询条件）
    /// </summary>
    Task<PagingResult<FinBalance>> QueryGeneralLedgerAsync(PagingCriteria criteria);
    /// <summary>
    /// 分页查询明细账（Filter 为 FinVoucherEntry 查询条件）
    /// </summary>
    Task<PagingResult<FinVoucherEntry>> QueryDetailLedgerAsync(PagingCriteria criteria);
    /// <summary>
    /// 分页查询序时账（Filter 为 FinVoucherEntry 查询条件）
    /// </summary>
    Task<PagingResult<FinVoucherEntry>> QueryChronologicalLedgerAsync(PagingCriteria criteria);
    /// <summary>
    /// 查询多栏账（按月数据 + 子科目）
    /// </summary>
    Task<MultiColumnResult> GetMultiColumnDataAsync(int year, int month, string? parentAccountId);
    /// <summary>
    /// 查询现金和银行日记账
    /// </summary>
    Task<List<CashJournalItem>> GetCashJournalAsync(int year, int month);
    /// <summary>
    /// 分页查询凭证
    /// </summary>
    Task<PagingResult<FinVoucher>> QueryVouchersAsync(PagingCriteria criteria);
    /// <summary>
    /// 获取凭证（带分录）
    /// </summary>
    Task<FinVoucher?> GetVoucherAsync(string id);
    /// <summary>
    /// 保存凭证
    /// </summary>
    Task<Result> SaveVoucherAsync(FinVoucher info);
    /// <summary>
    /// 保存凭证附件文件
    /// </summary>
    Task<Result> SaveVoucherFileAsync(UploadInfo<FinVoucher> info);
    /// <summary>
    /// 批量删除凭证
    /// </summary>
    Task<Result> DeleteVouchersAsync(List<FinVoucher> infos);
    /// <summary>
    /// 审核凭证
    /// </summary>
    Task<Result> ApproveVoucherAsync(FinVoucher info);
    /// <summary>
    /// 反审核凭证
    /// </summary>
    Task<Result> UnApproveVoucherAsync(FinVoucher info);
    /// <summary>
    /// 获取凭证类型列表
    /// </summary>
    Task<List<FinVoucherType>> GetVoucherTypesAsync();
    /// <summary>
    /// 获取当前开启的会计期间
    /// </summary>
    Task<FinPeriod?> GetOpenPeriodAsync();
    /// <summary>
    /// 分页查询试算平衡表
    /// </summary>
    Task<PagingResult<TrialBalanceItem>> QueryTrialBalanceAsync(PagingCriteria criteria);
    /// <summary>
    /// 获取资产负债表
    /// </summary>
    Task<List<BalanceSheetItem>> GetBalanceSheetAsync(int year, int month);
    /// <summary>
    /// 获取利润表
    /// </summary>
    Task<List<IncomeSheetItem>> GetIncomeSheetAsync(int year, int month);
    /// <summary>
    /// 获取现金流量表
    /// </summary>
    Task<List<CashFlowStatementItem>> GetCashFlowAsync(int year, int month);
    /// <summary>
    /// 期末结账
    /// </summary>
    Task<Result> PeriodClosingAsync(FinPeriod info);
    /// <summary>
    /// 反结账
    /// </summary>
    Task<Result> PeriodReopenAsync(FinPeriod info);
    /// <summary>
    /// 结转损益
    /// </summary>
    Task<Result> TransferProfitLossAsync(FinPeriod info);
    /// <summary>
    /// 导入凭证
    /// </summary>
    Task<Result> ImportVouchersAsync(List<VoucherImportItem> items, DateTime date, string typeId);
}
