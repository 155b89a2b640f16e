/*
 * Runs the finance back end: the chart of accounts, accounting periods, voucher types, vouchers
 * and their entries, ledgers, financial reports and period-end processing, all through the base
 * class's Database property. A voucher moves from Draft to Approved through ApproveVoucherAsync
 * and back through UnApproveVoucherAsync. Each move recomputes the FinBalance rows for the
 * voucher's accounts in its period, through UpdateBalancesAsync and RecomputeAccountBalanceAsync.
 * The trial balance, balance sheet and income statement read those balance rows. The cash flow,
 * cash journal, multi-column and ledger views read approved or posted vouchers and their entries
 * and join them in memory. PeriodClosingAsync copies a month's closing balances into the next
 * month's opening balances, so it uses whatever closing values exist when it runs.
 */
using Finance.Entities;

namespace Finance.Services;

/// <summary>
/// 财务系统服务实现类。
/// </summary>
[WebApi, Service]
class FinanceService(Context context) : ServiceBase(context), IFinanceService
{
    #region 会计科目

    /// <summary>
    /// 获取分页查询会计科目集合。
    /// </summary>
    /// <param name="criteria">分页查询条件。</param>
    /// <returns>分页会计科目集合。</returns>
    public async Task<PagingResult<FinAccount>> QueryAccountsAsync(PagingCriteria criteria)
    {
        // When the caller sends no ordering, pages are sorted by account code. The ??= operator
        // leaves an ordering the caller supplied untouched.
        criteria.OrderBys ??= ["Code"];
        var result = await Database.QueryPageAsync<FinAccount>(criteria);
        // Every account is loaded once so that parent names resolve in memory, even when the
        // parent sits outside the current page. A ParentId that matches no account leaves
        // ParentName null.
        var allAccounts = await Database.QueryListAsync<FinAccount>(a => true);
        foreach (var item in result.PageData)
        {
            if (!string.IsNullOrEmpty(item.ParentId))
            {
                // Each page row scans the whole account list, so a page of p rows over n accounts
                // costs up to p×n comparisons.
                var parent = allAccounts.FirstOrDefault(a => a.Id == item.ParentId);
                item.ParentName = parent?.Name;
            }
        }
        return result;
    }

    /// <summary>
    /// 保存会计科目。
    /// </summary>
    /// <param name="info">会计科目实体。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> SaveAccountAsync(FinAccount info)
    {
        var db = Database;
        // Load-or-create: an existing row is overwritten with the incoming values through
        // FillModel; otherwise a fresh FinAccount receives them.
        var old = await db.QueryByIdAsync<FinAccount>(info.Id);
        var model = old ?? new FinAccount();
        model.FillModel(info);

        // A new or edited account may not take a code another account already uses.
        var exist = await db.QueryAsync<FinAccount>(a => a.Code == model.Code && a.Id != model.Id);
        // Excluding the account's own Id lets an edit keep its code. Re-saving account X with code
        // 1001 matches only X, which the Id filter drops, so exist is null and the save goes on.
        if (exist != null) return Result.Error("科目编码 " + model.Code + " 已存在");

        // Level comes from the parent: a child of a level-2 account gets level 3. When ParentId is
        // empty, or names no stored account, Level keeps whatever FillModel copied in.
        if (!string.IsNullOrEmpty(model.ParentId))
        {
            var parent = await db.QueryByIdAsync<FinAccount>(model.ParentId);
            if (parent != null)
            {
                model.Level = parent.Level + 1;
                // A parent that gains a child stops being a leaf, and GetAccountSelectsAsync lists
                // only leaf accounts, so the parent drops out of that list. The parent is saved
                // only when the flag actually changes.
                if (parent.IsLeaf)
                {
                    parent.IsLeaf = false;
                    await db.SaveAsync(parent);
                }
            }
        }

        // The parent's IsLeaf change and this save are separate calls, not wrapped in
        // TransactionAsync. The parent is written first.
        await db.SaveAsync(model);
        return Result.Success("保存");
    }

    /// <summary>
    /// 删除会计科目。
    /// </summary>
    /// <param name="infos">会计科目集合。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> DeleteAccountsAsync(List<FinAccount> infos)
    {
        // A null or empty selection is rejected before any query runs.
        if (infos == null || infos.Count == 0)
            return Result.Error("请至少选择一条记录进行操作！");

        // All checks finish before the transaction starts, and the first failing account ends the
        // request, so nothing is deleted. Children are checked against stored rows, so selecting a
        // parent together with its child still fails on the parent.
        foreach (var item in infos)
        {
            var children = await Database.QueryListAsync<FinAccount>(a => a.ParentId == item.Id);
            if (children.Count > 0)
                return Result.Error("科目【" + item.Name + "】存在下级科目，不能删除");

            // Any entry that references the account blocks deletion, whatever the status of its
            // voucher.
            var usedInVoucher = await Database.QueryAsync<FinVoucherEntry>(e => e.AccountId == item.Id);
            if (usedInVoucher != null)
                return Result.Error("科目【" + item.Name + "】已被凭证使用，不能删除");
        }

        // The deletes run in one transaction, and its Result is returned as is. The parents of
        // deleted accounts keep their IsLeaf value.
        return await Database.TransactionAsync("删除", async (db) =>
        {
            foreach (var info in infos)
                await db.DeleteAsync<FinAccount>(info.Id);
        });
    }

    /// <summary>
    /// 获取会计科目树形结构。
    /// </summary>
    /// <returns>会计科目树集合。</returns>
    public async Task<List<AccountTreeItem>> GetAccountTreeAsync()
    {
        // The tree is built in memory from the full table. Roots are the accounts whose ParentId
        // is null.
        var list = await Database.QueryListAsync<FinAccount>(a => true);
        return BuildAccountTree(list, null);
    }

    /// <summary>
    /// 获取会计科目下拉选择集合。
    /// </summary>
    /// <returns>会计科目集合（仅末级科目）。</returns>
    public async Task<List<FinAccount>> GetAccountSelectsAsync()
    {
        // Leaf status is kept up to date by SaveAccountAsync, so this list holds the accounts with
        // no children.
        return await Database.QueryListAsync<FinAccount>(a => a.IsLeaf);
    }

    /// <summary>
    /// 获取所有会计科目。
    /// </summary>
    /// <returns>会计科目集合。</returns>
    public async Task<List<FinAccount>> GetAccountsAsync()
    {
        var list = await Database.QueryListAsync<FinAccount>(a => true);
        // The sort is an in-memory string sort, so code "1002" comes before "101": the two differ
        // first at the third character, where '0' sorts before '1'.
        return list.OrderBy(a => a.Code).ToList();
    }

    /// <summary>
    /// Each call takes the accounts whose ParentId equals parentId and fills their Children by
    /// recursing with each account's Id. An account whose ParentId is an empty string equals
    /// neither null nor any Id, so it appears nowhere in the tree. Each level scans the whole list,
    /// so n accounts cost about n² comparisons.
    /// </summary>
    private static List<AccountTreeItem> BuildAccountTree(List<FinAccount> accounts, string? parentId)
    {
        return accounts.Where(a => a.ParentId == parentId).OrderBy(a => a.Code).Select(a => new AccountTreeItem
        {
            Id = a.Id,
            Code = a.Code,
            Name = a.Name,
            ParentId = a.ParentId,
            Level = a.Level,
            Direction = a.Direction,
            Children = BuildAccountTree(accounts, a.Id)
        }).ToList();
    }

    #endregion

    #region 会计期间

    /// <summary>
    /// 获取分页查询会计期间集合。
    /// </summary>
    /// <param name="criteria">分页查询条件。</param>
    /// <returns>分页会计期间集合。</returns>
    public Task<PagingResult<FinPeriod>> QueryPeriodsAsync(PagingCriteria criteria)
    {
        // The criteria go straight to the paged query, with no default ordering and no extra names
        // filled in.
        return Database.QueryPageAsync<FinPeriod>(criteria);
    }

    /// <summary>
    /// 保存会计期间。
    /// </summary>
    /// <param name="info">会计期间实体。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> SavePeriodAsync(FinPeriod info)
    {
        var db = Database;
        // Same load-or-create pattern as accounts. Periods are saved without any duplicate or
        // range check.
        var old = await db.QueryByIdAsync<FinPeriod>(info.Id);
        var model = old ?? new FinPeriod();
        model.FillModel(info);
        await db.SaveAsync(model);
        return Result.Success("保存");
    }

    /// <summary>
    /// 打开会计期间（并自动关闭其他期间）。
    /// </summary>
    /// <param name="info">会计期间实体。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> OpenPeriodAsync(FinPeriod info)
    {
        // Every period is loaded and saved, including those whose flag does not change. If info.Id
        // matches no period, every period ends with IsOpen false. Each save is its own call.
        var db = Database;
        var periods = await db.QueryListAsync<FinPeriod>();
        foreach (var p in periods)
        {
            // Exactly one period stays open, whatever its year.
            p.IsOpen = p.Id == info.Id;
            await db.SaveAsync(p);
        }
        return Result.Success("期间已切换");
    }

    #endregion

    #region 凭证类型

    /// <summary>
    /// 获取分页查询凭证类型集合。
    /// </summary>
    /// <param name="criteria">分页查询条件。</param>
    /// <returns>分页凭证类型集合。</returns>
    public Task<PagingResult<FinVoucherType>> QueryVoucherTypesAsync(PagingCriteria criteria)
    {
        // The criteria go straight to the paged query.
        return Database.QueryPageAsync<FinVoucherType>(criteria);
    }

    /// <summary>
    /// 保存凭证类型。
    /// </summary>
    /// <param name="info">凭证类型实体。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> SaveVoucherTypeAsync(FinVoucherType info)
    {
        // Load-or-create, then save with no further checks.
        var db = Database;
        var old = await db.QueryByIdAsync<FinVoucherType>(info.Id);
        var model = old ?? new FinVoucherType();
        model.FillModel(info);
        await db.SaveAsync(model);
        return Result.Success("保存");
    }

    /// <summary>
    /// 删除凭证类型。
    /// </summary>
    /// <param name="infos">凭证类型集合。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> DeleteVoucherTypesAsync(List<FinVoucherType> infos)
    {
        // A null or empty selection is rejected before any lookup.
        if (infos == null || infos.Count == 0)
            return Result.Error("请至少选择一条记录进行操作！");

        foreach (var item in infos)
        {
            // A type is in use when any voucher, in any status, carries its Id. The first type in
            // use stops the whole request before the transaction.
            var usedInVoucher = await Database.QueryAsync<FinVoucher>(v => v.VoucherTypeId == item.Id);
            if (usedInVoucher != null)
                return Result.Error("凭证类型【" + item.Name + "】已被使用，不能删除");
        }

        // All selected types are deleted in one transaction.
        return await Database.TransactionAsync("删除", async (db) =>
        {
            foreach (var info in infos)
                await db.DeleteAsync<FinVoucherType>(info.Id);
        });
    }

    #endregion

    #region 账簿查询

    /// <summary>
    /// 获取分页查询总账数据。
    /// </summary>
    /// <param name="criteria">分页查询条件。</param>
    /// <returns>分页余额列表。</returns>
    public async Task<PagingResult<FinBalance>> QueryGeneralLedgerAsync(PagingCriteria criteria)
    {
        // The page is fetched first. Account names are filled in only for the rows on the page.
        var result = await Database.QueryPageAsync<FinBalance>(criteria);

        // batch load account names
        if (result.PageData.Count > 0)
        {
            // The account table is loaded only when the page has rows. ToDictionary throws if two
            // accounts share an Id.
            var allAccounts = await Database.QueryListAsync<FinAccount>(a => true);
            var accountDict = allAccounts.ToDictionary(a => a.Id, a => a.Name);
            foreach (var item in result.PageData)
            {
                // A balance whose account is missing shows its raw AccountId instead of a name.
                item.AccountName = accountDict.TryGetValue(item.AccountId, out var name) ? name : item.AccountId;
            }
        }
        return result;
    }

    /// <summary>
    /// 获取分页查询明细账数据（某科目的所有凭证分录）。
    /// </summary>
    /// <param name="criteria">分页查询条件。</param>
    /// <returns>分页凭证分录列表。</returns>
    public async Task<PagingResult<FinVoucherEntry>> QueryDetailLedgerAsync(PagingCriteria criteria)
    {
        // Pre-filter: approved/posted vouchers only
        var approvedVouchers = (await Database.QueryListAsync<FinVoucher>())
            .Where(v => v.Status == VoucherStatus.Approved || v.Status == VoucherStatus.Posted).ToList();
        // A hash set makes each entry's voucher check a constant-time lookup.
        var voucherIds = approvedVouchers.Select(v => v.Id).ToHashSet();

        // Get AccountId filter
        var accountId = criteria.Query?.FirstOrDefault(q => q.Id == "AccountId")?.Value;

        List<FinVoucherEntry> entries;
        // With an AccountId filter the query is narrowed in the database. Without one, every entry
        // is loaded.
        if (string.IsNullOrEmpty(accountId))
            entries = await Database.QueryListAsync<FinVoucherEntry>();
        else
            entries = await Database.QueryListAsync<FinVoucherEntry>(e => e.AccountId == accountId);

        // Filter by approved vouchers only
        entries = entries.Where(e => voucherIds.Contains(e.VoucherId)).ToList();

        // Batch load account names
        var allAccounts = await Database.QueryListAsync<FinAccount>(a => true);

        // Only the AccountId query field is applied. Paging, ordering and any other query fields
        // are ignored, and the whole filtered list comes back as one result.
        foreach (var entry in entries)
        {
            // Each entry scans the account list. A missing account gives an empty name rather than
            // the raw Id.
            var acct = allAccounts.FirstOrDefault(a => a.Id == entry.AccountId);
            entry.AccountName = acct?.Name ?? "";
        }

        // The total equals the row count, and every matching entry is returned in this single
        // page.
        return new PagingResult<FinVoucherEntry>(entries.Count, entries, null);
    }

    /// <summary>
    /// 获取流水账（所有已审核凭证分录，按日期排序）。
    /// </summary>
    /// <param name="criteria">分页查询条件。</param>
    /// <returns>分页凭证分录列表。</returns>
    public async Task<PagingResult<FinVoucherEntry>> QueryChronologicalLedgerAsync(PagingCriteria criteria)
    {
        // Read Year and Month from Query; both empty fall back to the current month.
        var year = criteria.Query?.FirstOrDefault(q => q.Id == "Year")?.Value;
        // Either field may be sent alone; the fallback only applies when both are missing.
        var month = criteria.Query?.FirstOrDefault(q => q.Id == "Month")?.Value;
        // With neither field sent, the current year and month are used.
        if (string.IsNullOrEmpty(year) && string.IsNullOrEmpty(month)) { year = $"{DateTime.Now.Year}"; month = $"{DateTime.Now.Month}"; }
        // A field that is given but unparsable falls back to the current value, while an empty
        // field becomes null and matches anything. Year "abc" with no Month gives y = current year
        // and m = null, so the whole year is listed. Month "3" alone gives y = null, so March of
        // every year is listed.
        int? y = string.IsNullOrEmpty(year) ? null : int.TryParse(year, out var yr) ? yr : DateTime.Now.Year;
        int? m = string.IsNullOrEmpty(month) ? null : int.TryParse(month, out var mo) ? mo : DateTime.Now.Month;

        // Pre-filter: approved/posted vouchers dated in the chosen year and month
        var approvedVouchers = (await Database.QueryListAsync<FinVoucher>())
            .Where(v => v.Status == VoucherStatus.Approved || v.Status == VoucherStatus.Posted)
            .Where(v => (y == null || v.VoucherDate.Year == y) && (m == null || v.VoucherDate.Month == m)).ToList();
        // Voucher Ids key the dictionary, so a single lookup both filters entries and supplies
        // each entry's date and number.
        var voucherDict = approvedVouchers.ToDictionary(v => v.Id);

        // Query all entries, then filter by approved voucher IDs
        var allEntries = await Database.QueryListAsync<FinVoucherEntry>();
        // Every entry in the table is loaded and then filtered in memory.
        var filtered = allEntries.Where(e => voucherDict.ContainsKey(e.VoucherId)).ToList();

        // Batch load account names
        var allAccounts = await Database.QueryListAsync<FinAccount>(a => true);
        // ToDictionary throws if two accounts share an Id.
        var accountDict = allAccounts.ToDictionary(a => a.Id, a => a.Name);

        // Enrich
        foreach (var entry in filtered)
        {
            // Date and number are copied onto each entry so the sort below and the display can use
            // them without joining again.
            if (voucherDict.TryGetValue(entry.VoucherId, out var voucher)) { entry.VoucherDate = voucher.VoucherDate; entry.VoucherNo = voucher.VoucherNo; }
            // An entry whose account is missing gets an empty name.
            entry.AccountName = accountDict.TryGetValue(entry.AccountId, out var name) ? name : "";
        }

        // Order by VoucherDate, VoucherNo, SortOrder
        var sorted = filtered.OrderBy(e => e.VoucherDate).ThenBy(e => e.VoucherNo).ThenBy(e => e.SortOrder).ToList();

        // The whole sorted list is returned as one page, whatever paging the criteria asked for.
        return new PagingResult<FinVoucherEntry>(sorted.Count, sorted, null);
    }

    #endregion

    #region 凭证操作

    /// <summary>
    /// 获取分页查询凭证集合。
    /// </summary>
    /// <param name="criteria">分页查询条件。</param>
    /// <returns>分页凭证集合。</returns>
    public async Task<PagingResult<FinVoucher>> QueryVouchersAsync(PagingCriteria criteria)
    {
        // Names are filled in only for the vouchers on the returned page.
        var result = await Database.QueryPageAsync<FinVoucher>(criteria);

        // batch load names - only when there are results
        if (result.PageData.Count > 0)
        {
            // Type and period tables are loaded in full only when the page is not empty.
            var typeList = await Database.QueryListAsync<FinVoucherType>(t => true);
            var typeDict = typeList.ToDictionary(t => t.Id, t => t.Name);
            var periodList = await Database.QueryListAsync<FinPeriod>(p => true);
            // A period is labelled Year-Month, with the month padded to two digits by D2, so month
            // 3 becomes "03".
            var periodDict = periodList.ToDictionary(p => p.Id, p =>
            $"{p.Year}-{p.Month:D2}");
            foreach (var v in result.PageData)
            {
                // A type or period that is missing shows its raw Id instead of a name.
                v.VoucherTypeName = typeDict.TryGetValue(v.VoucherTypeId, out var tn) ? tn : v.VoucherTypeId;
                v.PeriodName = periodDict.TryGetValue(v.PeriodId, out var pn) ? pn : v.PeriodId;
            }
        }
        return result;
    }

    /// <summary>
    /// 获取会计凭证类型集合。
    /// </summary>
    /// <returns>会计凭证类型集合。</returns>
    public async Task<List<FinVoucherType>> GetVoucherTypesAsync()
    {
        // Returns every voucher type, unsorted.
        return await Database.QueryListAsync<FinVoucherType>(t => true);
    }

    /// <summary>
    /// 获取当前开放的会计期间。
    /// </summary>
    /// <returns>当前开放的会计期间实体。</returns>
    public async Task<FinPeriod> GetOpenPeriodAsync()
    {
        // When no period is both open and not closed, callers get an empty FinPeriod rather than
        // null.
        return await Database.QueryAsync<FinPeriod>(p => p.IsOpen && !p.IsClosed) ?? new FinPeriod();
    }

    /// <summary>
    /// 获取会计凭证实体（含分录）。
    /// </summary>
    /// <param name="id">会计凭证标识。</param>
    /// <returns>会计凭证实体。</returns>
    public async Task<FinVoucher> GetVoucherAsync(string id)
    {
        // A blank or unknown id yields an empty FinVoucher rather than null, so callers never
        // receive null.
        if (string.IsNullOrWhiteSpace(id)) return new FinVoucher();
        var voucher = await Database.QueryByIdAsync<FinVoucher>(id);
        if (voucher == null) return new FinVoucher();
        // Entries are loaded separately and attached to the voucher.
        voucher.Entries = await Database.QueryListAsync<FinVoucherEntry>(e => e.VoucherId == id);
        if (voucher.Entries.Count > 0)
        {
            var accounts = await Database.QueryListAsync<FinAccount>(a => true);
            // Account labels are "Code Name": code 1001 with name X gives "1001 X". An entry whose
            // account is missing shows its AccountId.
            var dict = accounts.ToDictionary(a => a.Id, a => a.Code + " " + a.Name);
            foreach (var entry in voucher.Entries)
            {
                entry.AccountName = dict.TryGetValue(entry.AccountId, out var name) ? name : entry.AccountId;
            }
        }
        return voucher;
    }

    /// <summary>
    /// 保存会计凭证（含分录）。
    /// </summary>
    /// <param name="info">会计凭证实体。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> SaveVoucherAsync(FinVoucher info)
    {
        var db = Database;
        // Load-or-create; FillModel copies the incoming values, including Entries, onto the model
        // that is saved.
        var old = await db.QueryByIdAsync<FinVoucher>(info.Id);
        var model = old ?? new FinVoucher();
        model.FillModel(info);

        // Fill defaults for new vouchers
        if (model.IsNew)
        {
            // A new voucher always starts as Draft, whatever Status the client sent, and gets its
            // creator and creation time from the current user and clock.
            model.Status = VoucherStatus.Draft;
            model.CreateBy = CurrentUser?.Name;
            model.CreateTime = DateTime.Now;
            // The number is "PZ", then the local time to the second, then a random value from 100
            // to 998, since the upper bound of Random.Next is exclusive.
            model.VoucherNo = $"PZ{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";

            // A new voucher is placed in the open period. If no period is open, PeriodId keeps
            // whatever FillModel copied.
            var period = await db.QueryAsync<FinPeriod>(p => p.IsOpen && !p.IsClosed);
            if (period != null) model.PeriodId = period.Id;

            // When no type was chosen, the first type the query returns is used; with no types at
            // all, VoucherTypeId becomes null.
            if (string.IsNullOrEmpty(model.VoucherTypeId))
            {
                var voucherType = await db.QueryAsync<FinVoucherType>(t => true);
                model.VoucherTypeId = voucherType?.Id;
            }
        }
        else
        {
            // Editing existing: only draft vouchers can be edited
            var existing = await db.QueryByIdAsync<FinVoucher>(info.Id);
            // The check uses the stored row's Status, so the Status value the client sends does
            // not affect it.
            if (existing != null && existing.Status != VoucherStatus.Draft)
                return Result.Error("只有草稿状态的凭证才能修改");
        }

        // Validation happens before any write, and an invalid result goes back to the caller
        // unchanged.
        var valid = model.ValidateVoucher();
        if (!valid.IsValid) return valid;

        // Entries are replaced, not merged: the old rows for the voucher are deleted and each
        // current entry is inserted with a new Id. Saving a voucher with three entries gives them
        // SortOrder 1, 2 and 3 and changes all their Ids.
        var result = await db.TransactionAsync("保存", async (d) =>
        {
            // The header is saved before the entries, which take model.Id as their VoucherId.
            await d.SaveAsync(model);
            // delete old entries
            var oldEntries = await d.QueryListAsync<FinVoucherEntry>(e => e.VoucherId == model.Id);
            foreach (var oe in oldEntries) await d.DeleteAsync<FinVoucherEntry>(oe.Id);
            // save new entries
            for (int i = 0; i < model.Entries.Count; i++)
            {
                var entry = model.Entries[i];
                entry.Id = Utils.GetNextId();
                entry.VoucherId = model.Id;
                entry.SortOrder = i + 1;
                await d.InsertAsync(entry);
            }
        }, model);
        // The saved state, including the generated number and status, is copied back onto the
        // caller's object. IsNew is copied separately from the FillModel call.
        info.FillModel(model);
        info.IsNew = model.IsNew;
        return result;
    }

    /// <summary>
    /// 上传会计凭证，保存会计凭证信息、会计凭证目录及附件。
    /// </summary>
    /// <param name="info">上传文件信息。</param>
    /// <returns>保存结果。</returns>
    public async Task<Result> SaveVoucherFileAsync(UploadInfo<FinVoucher> info)
    {
        // Follows the same steps as SaveVoucherAsync but reads the voucher from info.Model and
        // also stores the attached files.
        var db = Database;
        var old = await db.QueryByIdAsync<FinVoucher>(info.Model.Id);
        var model = old ?? new FinVoucher();
        // FillModel copies the uploaded voucher's values, including its entries, onto the stored
        // or new model.
        model.FillModel(info.Model);

        // Fill defaults for new vouchers
        if (model.IsNew)
        {
            model.Status = VoucherStatus.Draft;
            model.CreateBy = CurrentUser?.Name;
            model.CreateTime = DateTime.Now;
            // Same numbering as SaveVoucherAsync: "PZ", then a timestamp, then a random value from
            // 100 to 998.
            model.VoucherNo = $"PZ{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";

            var period = await db.QueryAsync<FinPeriod>(p => p.IsOpen && !p.IsClosed);
            // If no period is open, PeriodId keeps the value copied from the upload.
            if (period != null) model.PeriodId = period.Id;

            if (string.IsNullOrEmpty(model.VoucherTypeId))
            {
                var voucherType = await db.QueryAsync<FinVoucherType>(t => true);
                model.VoucherTypeId = voucherType?.Id;
            }
        }
        else
        {
            // Editing existing: only draft vouchers can be edited
            var existing = await db.QueryByIdAsync<FinVoucher>(info.Model.Id);
            // As in SaveVoucherAsync, the stored status decides whether the edit is allowed.
            if (existing != null && existing.Status != VoucherStatus.Draft)
                return Result.Error("只有草稿状态的凭证才能修改");
        }

        var valid = model.ValidateVoucher();
        // Nothing is written, files included, when validation fails.
        if (!valid.IsValid) return valid;

        // When the upload carries no files, attachFiles is null.
        var attachFiles = info.Files?.GetAttachFiles("Attachments", "VoucherFiles", null);
        var result = await db.TransactionAsync("保存", async (d) =>
        {
            // Files are added inside the same transaction and keyed by model.Id. The callback
            // passed in does nothing.
            await d.AddFilesAsync(attachFiles, model.Id, key => { });
            await d.SaveAsync(model);
            // delete old entries
            var oldEntries = await d.QueryListAsync<FinVoucherEntry>(e => e.VoucherId == model.Id);
            // Old entries are deleted before the new ones are inserted, exactly as in
            // SaveVoucherAsync.
            foreach (var oe in oldEntries) await d.DeleteAsync<FinVoucherEntry>(oe.Id);
            // save new entries
            for (int i = 0; i < model.Entries.Count; i++)
            {
                var entry = model.Entries[i];
                entry.Id = Utils.GetNextId();
                entry.VoucherId = model.Id;
                // SortOrder follows list position, starting at 1.
                entry.SortOrder = i + 1;
                await d.InsertAsync(entry);
            }
        }, model);
        // The caller's model receives the saved values and the IsNew flag.
        info.Model.FillModel(model);
        info.Model.IsNew = model.IsNew;
        return result;
    }

    /// <summary>
    /// 删除会计凭证。
    /// </summary>
    /// <param name="infos">会计凭证集合。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> DeleteVouchersAsync(List<FinVoucher> infos)
    {
        // A null or empty selection is rejected before any lookup.
        if (infos == null || infos.Count == 0)
            return Result.Error("请至少选择一条记录进行操作！");

        // Validate: only draft vouchers can be deleted
        foreach (var item in infos)
        {
            var stored = await Database.QueryByIdAsync<FinVoucher>(item.Id);
            // The stored status wins when the row exists, so an approved voucher sent with Status
            // Draft is still refused. The incoming status is used only for vouchers that are not
            // stored.
            var status = stored != null ? stored.Status : item.Status;
            if (status != VoucherStatus.Draft)
                return Result.Error($"凭证【{stored?.VoucherNo ?? item.VoucherNo}】不是草稿状态，不能删除");
        }

        // For each voucher, its entries are deleted before its header, all inside one transaction.
        return await Database.TransactionAsync("删除", async (db) =>
        {
            foreach (var info in infos)
            {
                var entries = await db.QueryListAsync<FinVoucherEntry>(e => e.VoucherId == info.Id);
                foreach (var e in entries)
                    await db.DeleteAsync<FinVoucherEntry>(e.Id);
                await db.DeleteAsync<FinVoucher>(info.Id);
            }
        });
    }

    /// <summary>
    /// 凭证审核。
    /// </summary>
    /// <param name="info">会计凭证实体。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> ApproveVoucherAsync(FinVoucher info)
    {
        var db = Database;
        // The stored voucher is reloaded, so only the Id of the incoming object is used.
        var model = await db.QueryByIdAsync<FinVoucher>(info.Id);
        if (model == null) return Result.Error("凭证不存在");
        // Only a Draft voucher can be approved, so approving twice fails instead of being applied
        // twice.
        if (model.Status != VoucherStatus.Draft) return Result.Error("只有草稿凭证才能审核");
        // Entries are loaded so that UpdateBalancesAsync knows which accounts to recompute.
        model.Entries = await db.QueryListAsync<FinVoucherEntry>(e => e.VoucherId == model.Id);

        return await db.TransactionAsync("审核", async (d) =>
        {
            // The voucher is saved before balances are recomputed because the recompute reads
            // voucher statuses back through d and counts only Approved or Posted vouchers.
            // Reversing the two calls would leave this voucher out of the totals.
            model.Status = VoucherStatus.Approved;
            model.ApprovedBy = CurrentUser?.Name;
            model.ApprovedTime = DateTime.Now;
            await d.SaveAsync(model);
            await UpdateBalancesAsync(d, model);
        }, model);
    }

    /// <summary>
    /// 凭证弃审。
    /// </summary>
    /// <param name="info">会计凭证实体。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> UnApproveVoucherAsync(FinVoucher info)
    {
        var db = Database;
        var model = await db.QueryByIdAsync<FinVoucher>(info.Id);
        if (model == null) return Result.Error("凭证不存在");
        // Only an Approved voucher can be unapproved; a Posted voucher is refused here.
        if (model.Status != VoucherStatus.Approved) return Result.Error("只有已审核凭证才能弃审");
        // The entries name the accounts whose balances must be recomputed.
        model.Entries = await db.QueryListAsync<FinVoucherEntry>(e => e.VoucherId == model.Id);

        return await db.TransactionAsync("弃审", async (d) =>
        {
            // Saving the Draft status first makes the recompute leave this voucher out. Because
            // each balance is rebuilt from all remaining approved entries, nothing has to be
            // subtracted.
            model.Status = VoucherStatus.Draft;
            model.ApprovedBy = null;
            model.ApprovedTime = null;
            await d.SaveAsync(model);
            await UpdateBalancesAsync(d, model);
        }, model);
    }

    #endregion

    #region 报表

    /// <summary>
    /// 获取分页查询试算平衡表数据。
    /// </summary>
    /// <param name="criteria">分页查询条件。</param>
    /// <returns>分页试算平衡表集合。</returns>
    public async Task<PagingResult<TrialBalanceItem>> QueryTrialBalanceAsync(PagingCriteria criteria)
    {
        // Read Year and Month from Query
        var year = criteria.Query?.FirstOrDefault(q => q.Id == "Year")?.Value;
        // The two fields pick one of the four filters below.
        var month = criteria.Query?.FirstOrDefault(q => q.Id == "Month")?.Value;

        // All accounts are listed, so each appears even when it has no balance row.
        var allAccounts = await Database.QueryListAsync<FinAccount>(a => true);

        // If both empty, fallback to current month
        List<FinBalance> balances;
        // With neither field sent, only the current month's balances are used.
        if (string.IsNullOrEmpty(year) && string.IsNullOrEmpty(month))
        {
            var now = DateTime.Now;
            balances = await Database.QueryListAsync<FinBalance>(b => b.Year == now.Year && b.Month == now.Month);
        }
        else if (string.IsNullOrEmpty(month))
        {
            // Year alone covers every month of that year, and an unparsable year falls back to the
            // current one.
            var y = int.TryParse(year, out var yr) ? yr : DateTime.Now.Year;
            balances = await Database.QueryListAsync<FinBalance>(b => b.Year == y);
        }
        else if (string.IsNullOrEmpty(year))
        {
            // Month alone matches that month in every year.
            var m = int.TryParse(month, out var mo) ? mo : DateTime.Now.Month;
            balances = await Database.QueryListAsync<FinBalance>(b => b.Month == m);
        }
        else
        {
            // With both fields sent, exactly one month is matched, and each value falls back
            // separately when it cannot be parsed.
            var y = int.TryParse(year, out var yr) ? yr : DateTime.Now.Year;
            var m = int.TryParse(month, out var mo) ? mo : DateTime.Now.Month;
            balances = await Database.QueryListAsync<FinBalance>(b => b.Year == y && b.Month == m);
        }

        var items = new List<TrialBalanceItem>();
        // Rows follow account code order and include parent accounts as well as leaves.
        foreach (var acct in allAccounts.OrderBy(a => a.Code))
        {
            // Accounts with no balance row still appear, with zeros. Where several months match,
            // the latest one is shown.
            var bal = balances.Where(b => b.AccountId == acct.Id).OrderByDescending(b => b.Year).ThenByDescending(b => b.Month).FirstOrDefault();
            items.Add(new TrialBalanceItem
            {
                Code = acct.Code,
                Name = acct.Name,
                OpeningDebit = bal?.OpeningDebit ?? 0,
                OpeningCredit = bal?.OpeningCredit ?? 0,
                CurrentDebit = bal?.CurrentDebit ?? 0,
                CurrentCredit = bal?.CurrentCredit ?? 0,
                YearDebit = bal?.YearDebit ?? 0,
                YearCredit = bal?.YearCredit ?? 0,
                ClosingDebit = bal?.ClosingDebit ?? 0,
                ClosingCredit = bal?.ClosingCredit ?? 0
            });
        }

        // Total row
        var total = new TrialBalanceItem
        {
            Code = "",
            Name = "合计",
            OpeningDebit = items.Sum(i => i.OpeningDebit),
            OpeningCredit = items.Sum(i => i.OpeningCredit),
            CurrentDebit = items.Sum(i => i.CurrentDebit),
            CurrentCredit = items.Sum(i => i.CurrentCredit),
            YearDebit = items.Sum(i => i.YearDebit),
            YearCredit = items.Sum(i => i.YearCredit),
            ClosingDebit = items.Sum(i => i.ClosingDebit),
            ClosingCredit = items.Sum(i => i.ClosingCredit)
        };
        // The total row sums every account row above it, parents and children alike, and goes last
        // with an empty Code.
        items.Add(total);

        // The whole list, total row included, is one page, and its count includes the total row.
        return new PagingResult<TrialBalanceItem>(items.Count, items, null);
    }

    /// <summary>
    /// 获取资产负债表数据。
    /// </summary>
    /// <param name="year">年份。</param>
    /// <param name="month">月份。</param>
    /// <returns>资产负债表项集合。</returns>
    public async Task<List<BalanceSheetItem>> GetBalanceSheetAsync(int year, int month)
    {
        var allAccounts = await Database.QueryListAsync<FinAccount>(a => true);
        // Only balance rows for exactly this year and month are used. An account without one shows
        // zeros.
        var balances = await Database.QueryListAsync<FinBalance>(b => b.Year == year && b.Month == month);

        // Accounts with CategoryId "1" fill the left side, and those with "2" or "3" fill the
        // right side, in the order the query returned them, with no sort.
        var assetAccounts = allAccounts.Where(a => a.CategoryId == "1").ToList();
        var liabilityEquityAccounts = allAccounts.Where(a => a.CategoryId == "2" || a.CategoryId == "3").ToList();

        // The row count is the longer side's count: 5 left-side and 3 right-side accounts give 5
        // rows, and rows 4 and 5 leave the right-side fields at their defaults.
        var maxRows = Math.Max(assetAccounts.Count, liabilityEquityAccounts.Count);
        var items = new List<BalanceSheetItem>();

        for (int i = 0; i < maxRows; i++)
        {
            var item = new BalanceSheetItem();
            if (i < assetAccounts.Count)
            {
                var acct = assetAccounts[i];
                var bal = balances.FirstOrDefault(b => b.AccountId == acct.Id);
                item.AssetName = acct.Name;
                // Line numbers count separately on each side, starting at 1.
                item.AssetLine = i + 1;
                // A "Debit" account shows closing debit minus closing credit, and any other
                // direction shows the reverse. ClosingDebit 100 and ClosingCredit 30 give 70 under
                // Debit and −70 otherwise.
                item.AssetEndBalance = acct.Direction == "Debit"
                    ? (bal?.ClosingDebit ?? 0) - (bal?.ClosingCredit ?? 0)
                    : (bal?.ClosingCredit ?? 0) - (bal?.ClosingDebit ?? 0);
                // The opening amount uses the same sign rule as the closing amount.
                item.AssetBeginBalance = acct.Direction == "Debit"
                    ? (bal?.OpeningDebit ?? 0) - (bal?.OpeningCredit ?? 0)
                    : (bal?.OpeningCredit ?? 0) - (bal?.OpeningDebit ?? 0);
            }
            if (i < liabilityEquityAccounts.Count)
            {
                var acct = liabilityEquityAccounts[i];
                var bal = balances.FirstOrDefault(b => b.AccountId == acct.Id);
                item.LiabilityName = acct.Name;
                item.LiabilityLine = i + 1;
                // The right side mirrors the rule, with "Credit" as the direction that gives a
                // positive credit balance.
                item.LiabilityEndBalance = acct.Direction == "Credit"
                    ? (bal?.ClosingCredit ?? 0) - (bal?.ClosingDebit ?? 0)
                    : (bal?.ClosingDebit ?? 0) - (bal?.ClosingCredit ?? 0);
                // Opening amounts on the right side use the same sign rule as its closing amounts.
                item.LiabilityBeginBalance = acct.Direction == "Credit"
                    ? (bal?.OpeningCredit ?? 0) - (bal?.OpeningDebit ?? 0)
                    : (bal?.OpeningDebit ?? 0) - (bal?.OpeningCredit ?? 0);
            }
            items.Add(item);
        }

        return items;
    }

    /// <summary>
    /// 获取利润表数据。
    /// </summary>
    /// <param name="year">年份。</param>
    /// <param name="month">月份。</param>
    /// <returns>利润表项集合。</returns>
    public async Task<List<IncomeSheetItem>> GetIncomeSheetAsync(int year, int month)
    {
        var allAccounts = await Database.QueryListAsync<FinAccount>(a => true);
        var balances = await Database.QueryListAsync<FinBalance>(b => b.Year == year && b.Month == month);
        // Every month of the year is loaded, so that year-to-date amounts can sum each month's own
        // activity.
        var yearBalances = await Database.QueryListAsync<FinBalance>(b => b.Year == year);

        // Accounts with CategoryId "5" are listed in code order, parents included.
        var plAccounts = allAccounts.Where(a => a.CategoryId == "5").ToList();
        var items = new List<IncomeSheetItem>();
        int lineNo = 0;

        foreach (var acct in plAccounts.OrderBy(a => a.Code))
        {
            lineNo++;
            var bal = balances.FirstOrDefault(b => b.AccountId == acct.Id);
            var yearBals = yearBalances.Where(b => b.AccountId == acct.Id);

            items.Add(new IncomeSheetItem
            {
                ItemName = acct.Name,
                LineNo = lineNo,
                CurrentAmount = (bal?.ClosingCredit ?? 0) - (bal?.ClosingDebit ?? 0),
                YearAmount = yearBals.Sum(b => b.CurrentCredit - b.CurrentDebit)
            });
        }

        // Net profit
        var totalRevenue = items.Where(i => i.CurrentAmount > 0).Sum(i => i.CurrentAmount);
        // Positive rows add up as revenue and negative rows as expense, so amounts 500, −200 and
        // −50 give 500 − 250 = 250. That equals the plain sum of the rows.
        var totalExpense = items.Where(i => i.CurrentAmount < 0).Sum(i => Math.Abs(i.CurrentAmount));
        var yearRevenue = items.Where(i => i.YearAmount > 0).Sum(i => i.YearAmount);
        var yearExpense = items.Where(i => i.YearAmount < 0).Sum(i => Math.Abs(i.YearAmount));
        // Net profit takes the line number after the last account row.
        lineNo++;
        items.Add(new IncomeSheetItem
        {
            ItemName = "净利润",
            LineNo = lineNo,
            CurrentAmount = totalRevenue - totalExpense,
            YearAmount = yearRevenue - yearExpense
        });

        return items;
    }

    /// <summary>
    /// 获取现金流量表数据。
    /// </summary>
    /// <param name="year">年份。</param>
    /// <param name="month">月份。</param>
    /// <returns>现金流量表项集合。</returns>
    public async Task<List<CashFlowStatementItem>> GetCashFlowAsync(int year, int month)
    {
        var items = new List<CashFlowStatementItem>();

        // Load account data
        var allAccounts = await Database.QueryListAsync<FinAccount>(a => true);
        // Cash and bank accounts together form the cash set, and only their entries drive the
        // statement.
        var cashIds = allAccounts.Where(a => a.IsCash || a.IsBank).Select(a => a.Id).ToHashSet();
        // Maps Id to account so GetCategory can find counterpart categories. Unknown Ids give an
        // empty category.
        var accountDict = allAccounts.ToDictionary(a => a.Id, a => a);

        // Helper: get account categoryId
        string GetCategory(string accountId) =>
            accountDict.TryGetValue(accountId, out var a) ? a.CategoryId : "";

        // Load period vouchers (Approved/Posted)
        var vouchers = await Database.QueryListAsync<FinVoucher>(v =>
            v.VoucherDate.Year == year && v.VoucherDate.Month == month &&
            (v.Status == VoucherStatus.Approved || v.Status == VoucherStatus.Posted));
        // Vouchers are selected by the calendar date on the voucher, not by PeriodId.
        var voucherIds = vouchers.Select(v => v.Id).ToHashSet();
        var allEntries = await Database.QueryListAsync<FinVoucherEntry>();
        // Entries are loaded in full once, and both the month and year lists are filtered from
        // that one load.
        var periodEntries = allEntries.Where(e => voucherIds.Contains(e.VoucherId)).ToList();

        // Load year vouchers
        var yearVouchers = await Database.QueryListAsync<FinVoucher>(v =>
            v.VoucherDate.Year == year && (v.Status == VoucherStatus.Approved || v.Status == VoucherStatus.Posted));
        var allYearIds = yearVouchers.Select(v => v.Id).ToHashSet();
        // The year list covers every approved or posted voucher dated in that year, including
        // later months.
        var yearEntries = allEntries.Where(e => allYearIds.Contains(e.VoucherId)).ToList();

        // Initialize group values
        var groupValues = new Dictionary<string, decimal>();
        // One dictionary per column, both keyed by the rule names below.
        var yearGroupValues = new Dictionary<string, decimal>();

        // Categorization rules
        var rules = new Dictionary<string, (string name, string section, bool isSummary, bool isNetIncome)>
        {
            // Each key is one statement row. The name in each tuple becomes the row label at 960,
            // and LineNo follows the order in which this dictionary is enumerated there.
            ["OpHeader"] = ("一、经营活动产生的现金流量", "Operating", false, false),
            ["OpSale"] = ("销售商品、提供劳务收到的现金", "Operating", false, false),
            ["OpTaxRefund"] = ("收到的税费返还", "Operating", false, false),
            ["OpOtherIn"] = ("收到其他与经营活动有关的现金", "Operating", false, false),
            ["OpInSub"] = ("经营活动现金流入小计", "Operating", true, false),
            ["OpPurchase"] = ("购买商品、接受劳务支付的现金", "Operating", false, false),
            ["OpSalary"] = ("支付给职工以及为职工支付的现金", "Operating", false, false),
            ["OpTaxPay"] = ("支付的各项税费", "Operating", false, false),
            ["OpOtherOut"] = ("支付其他与经营活动有关的现金", "Operating", false, false),
            ["OpOutSub"] = ("经营活动现金流出小计", "Operating", true, false),
            ["OpNet"] = ("经营活动产生的现金流量净额", "Operating", false, true),
            ["IvHeader"] = ("二、投资活动产生的现金流量", "Investing", false, false),
            ["IvReturn"] = ("收回投资收到的现金", "Investing", false, false),
            ["IvIncome"] = ("取得投资收益收到的现金", "Investing", false, false),
            ["IvDisposal"] = ("处置固定资产、无形资产和其他长期资产收回的现金净额", "Investing", false, false),
            ["IvInSub"] = ("投资活动现金流入小计", "Investing", true, false),
            ["IvPurchase"] = ("购建固定资产、无形资产和其他长期资产支付的现金", "Investing", false, false),
            ["IvInvest"] = ("投资支付的现金", "Investing", false, false),
            ["IvOutSub"] = ("投资活动现金流出小计", "Investing", true, false),
            ["IvNet"] = ("投资活动产生的现金流量净额", "Investing", false, true),
            ["FnHeader"] = ("三、筹资活动产生的现金流量", "Financing", false, false),
            ["FnEquity"] = ("吸收投资收到的现金", "Financing", false, false),
            ["FnBorrow"] = ("取得借款收到的现金", "Financing", false, false),
            ["FnInSub"] = ("筹资活动现金流入小计", "Financing", true, false),
            ["FnRepay"] = ("偿还债务支付的现金", "Financing", false, false),
            ["FnDividend"] = ("分配股利、利润或偿付利息支付的现金", "Financing", false, false),
            ["FnOutSub"] = ("筹资活动现金流出小计", "Financing", true, false),
            ["FnNet"] = ("筹资活动产生的现金流量净额", "Financing", false, true),
            ["ExRate"] = ("四、汇率变动对现金及现金等价物的影响", "Total", false, false),
            ["NetInc"] = ("五、现金及现金等价物净增加额", "Total", false, true),
            ["BeginBal"] = ("加：期初现金及现金等价物余额", "Total", false, false),
            ["EndBal"] = ("六、期末现金及现金等价物余额", "Total", false, false),
        };

        // Every key starts at zero, so the indexing below never misses a key. Rows that
        // CategorizeCashEntry never returns, such as OpTaxRefund or FnBorrow, stay at zero unless
        // a later step sets them.
        foreach (var key in rules.Keys)
        {
            groupValues[key] = 0;
            yearGroupValues[key] = 0;
        }

        // Classify and accumulate cash flows for the period
        foreach (var entry in periodEntries)
        {
            // Only entries on cash or bank accounts drive flows; the other entries act only as
            // counterparts.
            if (!cashIds.Contains(entry.AccountId)) continue;
            // Counterparts leave out the other cash accounts in the same voucher, so a transfer
            // between two cash accounts has none and is left out.
            var counterparts = periodEntries.Where(e => e.VoucherId == entry.VoucherId && e.Id != entry.Id && !cashIds.Contains(e.AccountId)).ToList();

            // Example: a voucher debits bank 1000 and credits an account with CategoryId "5". The
            // bank entry's only counterpart has category "5", so OpSale grows by 1000.
            var group = CategorizeCashEntry(entry, counterparts, GetCategory);
            if (group != null)
            {
                // Inflows add the debit and outflows add the credit, so each group holds a positive
                // amount and the net rows subtract the outflow subtotal.
                groupValues[group] += entry.DebitAmount > 0 ? entry.DebitAmount : entry.CreditAmount;
            }
        }

        // Classify year data
        foreach (var entry in yearEntries)
        {
            // The year column repeats the month logic over the whole year's entries.
            if (!cashIds.Contains(entry.AccountId)) continue;
            var counterparts = yearEntries.Where(e => e.VoucherId == entry.VoucherId && e.Id != entry.Id && !cashIds.Contains(e.AccountId)).ToList();

            var group = CategorizeCashEntry(entry, counterparts, GetCategory);
            if (group != null)
            {
                yearGroupValues[group] += entry.DebitAmount > 0 ? entry.DebitAmount : entry.CreditAmount;
            }
        }

        // Period beginning/ending balances
        var cashBalances = await Database.QueryListAsync<FinBalance>(b => b.Year == year && b.Month == month && cashIds.Contains(b.AccountId));
        // Beginning and ending cash are net debits across all cash accounts: openings of 300 debit
        // and 50 credit give 250.
        var beginBal = cashBalances.Sum(b => b.OpeningDebit - b.OpeningCredit);
        var endBal = cashBalances.Sum(b => b.ClosingDebit - b.ClosingCredit);
        // The net increase is ending minus beginning. The year column is given the same month
        // figures for this row and the two balance rows below.
        groupValues["NetInc"] = endBal - beginBal;
        yearGroupValues["NetInc"] = endBal - beginBal;
        groupValues["BeginBal"] = beginBal;
        yearGroupValues["BeginBal"] = beginBal;
        groupValues["EndBal"] = endBal;
        yearGroupValues["EndBal"] = endBal;

        // Summary row calculations
        // OpInSub = OpSale + OpTaxRefund + OpOtherIn
        var opIn = groupValues["OpSale"] + groupValues["OpTaxRefund"] + groupValues["OpOtherIn"];
        var opOut = groupValues["OpPurchase"] + groupValues["OpSalary"] + groupValues["OpTaxPay"] + groupValues["OpOtherOut"];
        groupValues["OpInSub"] = opIn;
        groupValues["OpOutSub"] = opOut;
        // Subtotals and nets are computed after classification and overwrite the zero start
        // values: inflows of 1500 and outflows of 600 give OpNet 900.
        groupValues["OpNet"] = opIn - opOut;

        // Year versions
        var opInY = yearGroupValues["OpSale"] + yearGroupValues["OpTaxRefund"] + yearGroupValues["OpOtherIn"];
        var opOutY = yearGroupValues["OpPurchase"] + yearGroupValues["OpSalary"] + yearGroupValues["OpTaxPay"] + yearGroupValues["OpOtherOut"];
        yearGroupValues["OpInSub"] = opInY;
        yearGroupValues["OpOutSub"] = opOutY;
        // The year column repeats the same sums from its own group totals.
        yearGroupValues["OpNet"] = opInY - opOutY;

        // IvInSub = IvReturn + IvIncome + IvDisposal
        var ivIn = groupValues["IvReturn"] + groupValues["IvIncome"] + groupValues["IvDisposal"];
        var ivOut = groupValues["IvPurchase"] + groupValues["IvInvest"];
        groupValues["IvInSub"] = ivIn;
        groupValues["IvOutSub"] = ivOut;
        // Investing net is the inflow subtotal minus the outflow subtotal, as for operating
        // activities.
        groupValues["IvNet"] = ivIn - ivOut;

        var ivInY = yearGroupValues["IvReturn"] + yearGroupValues["IvIncome"] + yearGroupValues["IvDisposal"];
        var ivOutY = yearGroupValues["IvPurchase"] + yearGroupValues["IvInvest"];
        yearGroupValues["IvInSub"] = ivInY;
        yearGroupValues["IvOutSub"] = ivOutY;
        // Year column of the investing rows.
        yearGroupValues["IvNet"] = ivInY - ivOutY;

        // FnInSub = FnEquity + FnBorrow
        var fnIn = groupValues["FnEquity"] + groupValues["FnBorrow"];
        var fnOut = groupValues["FnRepay"] + groupValues["FnDividend"];
        groupValues["FnInSub"] = fnIn;
        groupValues["FnOutSub"] = fnOut;
        // Financing follows the same pattern, with two inflow rows and two outflow rows.
        groupValues["FnNet"] = fnIn - fnOut;

        var fnInY = yearGroupValues["FnEquity"] + yearGroupValues["FnBorrow"];
        var fnOutY = yearGroupValues["FnRepay"] + yearGroupValues["FnDividend"];
        yearGroupValues["FnInSub"] = fnInY;
        yearGroupValues["FnOutSub"] = fnOutY;
        // Year column of the financing rows.
        yearGroupValues["FnNet"] = fnInY - fnOutY;

        // Build result items
        int idx = 0;
        // One row is emitted per rule, header rows included with amounts of 0, and LineNo counts
        // from 1.
        foreach (var kvp in rules)
        {
            idx++;
            var (name, _, _, _) = kvp.Value;
            items.Add(new CashFlowStatementItem
            {
                ItemName = name,
                LineNo = idx,
                CurrentAmount = groupValues[kvp.Key],
                YearAmount = yearGroupValues[kvp.Key]
            });
        }

        return items;
    }

    /// <summary>
    /// 获取现金日记账数据。
    /// </summary>
    /// <param name="year">年份。</param>
    /// <param name="month">月份。</param>
    /// <returns>现金日记账项集合。</returns>
    public async Task<List<CashJournalItem>> GetCashJournalAsync(int year, int month)
    {
        var allAccounts = await Database.QueryListAsync<FinAccount>(a => true);
        // Cash and bank accounts together make up the journal.
        var cashIds = allAccounts.Where(a => a.IsCash || a.IsBank).Select(a => a.Id).ToHashSet();
        var accountDict = allAccounts.ToDictionary(a => a.Id, a => a.Name);

        var vouchers = await Database.QueryListAsync<FinVoucher>(v =>
            v.VoucherDate.Year == year && v.VoucherDate.Month == month &&
            (v.Status == VoucherStatus.Approved || v.Status == VoucherStatus.Posted));
        var voucherIds = vouchers.Select(v => v.Id).ToHashSet();
        // One lookup gives both the sort keys and the date and number shown for each line.
        var voucherDict = vouchers.ToDictionary(v => v.Id);

        var allEntries = await Database.QueryListAsync<FinVoucherEntry>();
        var periodEntries = allEntries.Where(e => voucherIds.Contains(e.VoucherId)).ToList();

        // Cash account entries only
        var cashEntries = periodEntries.Where(e => cashIds.Contains(e.AccountId))
            .OrderBy(e => voucherDict[e.VoucherId].VoucherDate).ThenBy(e => voucherDict[e.VoucherId].VoucherNo).ThenBy(e => e.SortOrder).ToList();

        // Opening balance
        var openingBalance = (await Database.QueryListAsync<FinBalance>(b =>
            b.Year == year && b.Month == month && cashIds.Contains(b.AccountId)))
            .Sum(b => b.OpeningDebit - b.OpeningCredit);

        var items = new List<CashJournalItem>();
        // One running balance spans all cash accounts together, not one per account.
        var runningBalance = openingBalance;

        foreach (var entry in cashEntries)
        {
            var voucher = voucherDict.GetValueOrDefault(entry.VoucherId);
            // Counterparts are the voucher's non-cash entries, with names deduplicated, empty
            // names dropped and the rest joined with "、".
            var counterpartNames = periodEntries
                .Where(e => e.VoucherId == entry.VoucherId && e.Id != entry.Id && !cashIds.Contains(e.AccountId))
                .Select(c => accountDict.GetValueOrDefault(c.AccountId) ?? "")
                .Where(n => !string.IsNullOrEmpty(n))
                .Distinct()
                .ToList();

            var debit = entry.DebitAmount;
            var credit = entry.CreditAmount;
            // Each line moves the balance by debit minus credit: an opening of 500, then a debit
            // of 200, gives 700, and a credit of 50 after that gives 650.
            runningBalance += debit - credit;

            items.Add(new CashJournalItem
            {
                VoucherDate = voucher?.VoucherDate,
                VoucherNo = voucher?.VoucherNo,
                AccountName = accountDict.GetValueOrDefault(entry.AccountId) ?? "",
                Summary = entry.Summary,
                CounterpartName = string.Join("、", counterpartNames),
                DebitAmount = debit,
                CreditAmount = credit,
                Balance = runningBalance
            });
        }

        return items;
    }

    /// <summary>
    /// 获取多栏账数据。
    /// </summary>
    /// <param name="year">年份。</param>
    /// <param name="month">月份。</param>
    /// <param name="parentAccountId">父级科目标识。</param>
    /// <returns>多栏账式结果。</returns>
    public async Task<MultiColumnResult> GetMultiColumnDataAsync(int year, int month, string parentAccountId)
    {
        var allAccounts = await Database.QueryListAsync<FinAccount>(a => true);
        // The parent row supplies the single column when the account has no children.
        var parent = allAccounts.FirstOrDefault(a => a.Id == parentAccountId);

        // Get sub-accounts (leaf accounts under parent)
        var subAccounts = allAccounts.Where(a => a.ParentId == parentAccountId && a.IsLeaf)
            .OrderBy(a => a.Code).ToList();

        // If no leaf sub-accounts, try direct children
        if (subAccounts.Count == 0)
        {
            subAccounts = allAccounts.Where(a => a.ParentId == parentAccountId)
                .OrderBy(a => a.Code).ToList();
            if (subAccounts.Count == 0)
                subAccounts = new List<FinAccount> { parent! };
        }

        var subIds = subAccounts.Select(a => a.Id).ToHashSet();

        var vouchers = await Database.QueryListAsync<FinVoucher>(v =>
            v.VoucherDate.Year == year && v.VoucherDate.Month == month &&
            (v.Status == VoucherStatus.Approved || v.Status == VoucherStatus.Posted));
        var voucherIds = vouchers.Select(v => v.Id).ToHashSet();
        var voucherDict = vouchers.ToDictionary(v => v.Id);

        var allEntries = await Database.QueryListAsync<FinVoucherEntry>();
        // Only the column accounts' entries from the month's approved or posted vouchers are kept,
        // sorted by date, number and entry order.
        var relevantEntries = allEntries.Where(e => voucherIds.Contains(e.VoucherId) && subIds.Contains(e.AccountId))
            .OrderBy(e => voucherDict[e.VoucherId].VoucherDate).ThenBy(e => voucherDict[e.VoucherId].VoucherNo).ThenBy(e => e.SortOrder).ToList();

        // Maps Id to account so that each entry can find its column name.
        var acctDict = allAccounts.ToDictionary(a => a.Id, a => a);

        // Group entries by voucher
        var groups = relevantEntries.GroupBy(e => e.VoucherId).ToList();

        var rows = new List<Dictionary<string, object?>>();
        foreach (var group in groups)
        {
            var voucher = voucherDict.GetValueOrDefault(group.Key);
            if (voucher == null) continue;

            var row = new Dictionary<string, object?>();
            // Dates are written as year-month-day text.
            row["VoucherDate"] = voucher.VoucherDate.ToString("yyyy-MM-dd");
            row["VoucherNo"] = voucher.VoucherNo;
            // Distinct summaries from the voucher's entries are joined with "; ".
            row["Summary"] = string.Join("; ", group.Select(e => e.Summary).Distinct());

            // Initialize sub-account columns to 0
            foreach (var acct in subAccounts)
                row[acct.Name] = 0m;

            decimal rowTotal = 0;
            foreach (var entry in group)
            {
                var acct = acctDict.GetValueOrDefault(entry.AccountId);
                if (acct != null && row.ContainsKey(acct.Name))
                {
                    // A debit is used when it is above zero, otherwise the credit. Both count
                    // positively, and entries for the same account in the voucher add up in its
                    // cell as in SubTotal.
                    var amount = entry.DebitAmount > 0 ? entry.DebitAmount : entry.CreditAmount;
                    // Example: a debit of 300 on one column and a credit of 120 on another give
                    // cells of 300 and 120 and a SubTotal of 420.
                    row[acct.Name] = (decimal)row[acct.Name]! + amount;
                    rowTotal += amount;
                }
            }
            // SubTotal counts only entries whose account has a column in the row.
            row["SubTotal"] = rowTotal;

            rows.Add(row);
        }

        return new MultiColumnResult
        {
            SubAccounts = subAccounts,
            Rows = rows
        };
    }

    /// <summary>
    /// Picks a statement row for a cash entry from its side and the categories of its counterparts,
    /// checked in a fixed priority. A credit whose counterparts have categories "1" and "4" returns
    /// OpPurchase, because "4" is checked first.
    /// </summary>
    private static string? CategorizeCashEntry(FinVoucherEntry entry, List<FinVoucherEntry> counterparts, Func<string, string> getCategory)
    {
        // An entry counts as an inflow only when its debit is above zero, so an entry with both
        // amounts at zero falls on the outflow side.
        var isDebit = entry.DebitAmount > 0;

        // With no counterparts there is nothing to classify, and the caller skips the entry.
        if (counterparts.Count == 0) return null;

        var counterCategories = counterparts.Select(c => getCategory(c.AccountId)).Distinct().ToList();

        if (isDebit)
        {
            if (counterCategories.Any(c => c == "5")) return "OpSale";
            if (counterCategories.Any(c => c == "3")) return "FnEquity";
            return "OpOtherIn";
        }
        else
        {
            if (counterCategories.Any(c => c == "4")) return "OpPurchase";
            if (counterCategories.Any(c => c == "1")) return "IvPurchase";
            return "OpOtherOut";
        }
    }

    #endregion

    #region 期末处理

    /// <summary>
    /// 期末结账。
    /// </summary>
    /// <param name="info">会计期间实体。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> PeriodClosingAsync(FinPeriod info)
    {
        var db = Database;
        var period = await db.QueryByIdAsync<FinPeriod>(info.Id);
        // The guards return before any write: the period must exist and must not already be
        // closed.
        if (period == null) return Result.Error("期间不存在");
        if (period.IsClosed) return Result.Error("期间已结账");

        // validate no unapproved vouchers in this period
        var draftVoucher = await db.QueryAsync<FinVoucher>(v => v.PeriodId == period.Id && v.Status == VoucherStatus.Draft);
        // Only Draft vouchers whose PeriodId is this period block closing.
        if (draftVoucher != null) return Result.Error("期间内有未审核凭证，不能结账");

        await db.TransactionAsync("期末结转", async (d) =>
        {
            // The closed month's balance rows are the source, read inside the transaction.
            var balances = await d.QueryListAsync<FinBalance>(b => b.Year == period.Year && b.Month == period.Month);

            // Carry closing balances to next period
            int nextMonth = period.Month == 12 ? 1 : period.Month + 1;
            // December rolls into January of the next year: month 12 gives month 1 and year + 1.
            int nextYear = period.Month == 12 ? period.Year + 1 : period.Year;

            foreach (var bal in balances)
            {
                // An existing next-month row is updated in place; otherwise a new one is created
                // with an empty PeriodId.
                var nextBal = await d.QueryAsync<FinBalance>(b
                    => b.AccountId == bal.AccountId && b.Year == nextYear && b.Month == nextMonth);
                if (nextBal == null)
                {
                    nextBal = new FinBalance
                    {
                        AccountId = bal.AccountId,
                        Year = nextYear,
                        Month = nextMonth,
                        PeriodId = "",
                        AppId = CurrentUser?.AppId,
                        CompNo = CurrentUser?.CompNo
                    };
                }
                // Opening takes the prior closing, and current activity resets to zero. A closing
                // debit of 800 becomes an opening debit of 800 next month.
                nextBal.OpeningDebit = bal.ClosingDebit;
                nextBal.OpeningCredit = bal.ClosingCredit;
                nextBal.CurrentDebit = 0;
                nextBal.CurrentCredit = 0;
                // Year totals already include the closed month's activity, so they carry forward
                // unchanged within the year; a new year starts them at zero.
                nextBal.YearDebit = nextYear == period.Year ? bal.YearDebit : 0;
                nextBal.YearCredit = nextYear == period.Year ? bal.YearCredit : 0;
                // With nothing posted yet, closing equals opening until
                // RecomputeAccountBalanceAsync runs for that month.
                nextBal.ClosingDebit = nextBal.OpeningDebit;
                nextBal.ClosingCredit = nextBal.OpeningCredit;
                await d.SaveAsync(nextBal);
            }

            // The period is flagged closed in the same transaction as the carried balances.
            period.IsClosed = true;
            await d.SaveAsync(period);
        });

        return Result.Success("结账成功");
    }

    /// <summary>
    /// 反结账。
    /// </summary>
    /// <param name="info">会计期间实体。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> PeriodReopenAsync(FinPeriod info)
    {
        var db = Database;
        var period = await db.QueryByIdAsync<FinPeriod>(info.Id);
        if (period == null) return Result.Error("期间不存在");
        if (!period.IsClosed) return Result.Error("期间未结账，无需反结账");

        // Only the flag is cleared. The next month's rows that closing wrote stay as they are.
        period.IsClosed = false;
        await db.SaveAsync(period);
        return Result.Success("反结账成功");
    }

    /// <summary>
    /// 期末结转损益。
    /// </summary>
    /// <param name="info">会计期间实体。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> TransferProfitLossAsync(FinPeriod info)
    {
        var db = Database;
        var period = await db.QueryByIdAsync<FinPeriod>(info.Id);
        if (period == null) return Result.Error("期间不存在");
        // Closed periods are refused, so the generated voucher always belongs to a period that is
        // still open for entries.
        if (period.IsClosed) return Result.Error("期间已结账，不能生成凭证");

        // Find profit or loss accounts
        var allAccounts = await db.QueryListAsync<FinAccount>(a => true);
        // The profit account is the first account in load order whose code is 4103 or whose name
        // contains the text shown.
        var profitAccount = allAccounts.FirstOrDefault(a => a.Code == "4103" || a.Name.Contains("本年利润"));
        if (profitAccount == null) return Result.Error("未找到本年利润科目，请先添加科目编码4103的科目");

        // Get profit/loss account balances for the period
        var plAccounts = allAccounts.Where(a => a.CategoryId == "5" && a.IsLeaf).ToList();
        // The period's balance rows are matched on year and month, not on PeriodId.
        var balances = await db.QueryListAsync<FinBalance>(b => b.Year == period.Year && b.Month == period.Month);

        // Find a voucher type to use
        var vt = await db.QueryListAsync<FinVoucherType>(t => true);
        // The first voucher type returned is used; with no types at all, the Id is an empty
        // string.
        var defaultVoucherType = vt.FirstOrDefault();
        var voucherTypeId = defaultVoucherType?.Id ?? "";

        // Build debit entries (elimination of income accounts) and credit entries (elimination of expense accounts)
        var debitEntries = new List<FinVoucherEntry>();
        var creditEntries = new List<FinVoucherEntry>();
        decimal totalDebit = 0;
        decimal totalCredit = 0;
        int lineNo = 0;

        foreach (var acct in plAccounts)
        {
            var bal = balances.FirstOrDefault(b => b.AccountId == acct.Id);
            // A positive net debit is credited away and a negative one is debited away. A closing
            // debit of 300 gives a credit line of 300, and a closing credit of 900 gives −900 and
            // a debit line of 900.
            var closingBalance = (bal?.ClosingDebit ?? 0) - (bal?.ClosingCredit ?? 0);
            // Accounts whose balance is already zero get no line.
            if (closingBalance == 0) continue;

            if (closingBalance > 0)
            {
                // Expense account: needs credit to zero out
                lineNo++;
                creditEntries.Add(new FinVoucherEntry
                {
                    AccountId = acct.Id,
                    Summary = "结转" + acct.Name,
                    DebitAmount = 0,
                    CreditAmount = Math.Abs(closingBalance),
                    SortOrder = lineNo
                });
                totalCredit += Math.Abs(closingBalance);
            }
            else
            {
                // Income account: needs debit to zero out
                lineNo++;
                debitEntries.Add(new FinVoucherEntry
                {
                    AccountId = acct.Id,
                    Summary = "结转" + acct.Name,
                    DebitAmount = Math.Abs(closingBalance),
                    CreditAmount = 0,
                    SortOrder = lineNo
                });
                totalDebit += Math.Abs(closingBalance);
            }
        }

        // Generate voucher: debit = credit = total, plus profit/loss year account entry
        var now = DateTime.Now;
        // The voucher is dated at the period's end date when it has one, otherwise now. Its number
        // is built from the period year, the two-digit month and a fixed "-001".
        var voucher = new FinVoucher
        {
            VoucherDate = period.EndDate ?? now,
            PeriodId = period.Id,
            VoucherNo = $"JZ-{period.Year}{period.Month:D2}-001",
            VoucherTypeId = voucherTypeId,
            Status = VoucherStatus.Draft,
            Entries = new List<FinVoucherEntry>()
        };

        // First debits (elimination of income), then profit account credit
        int sortOrder = 0;
        // Debit lines come first and are renumbered in order.
        foreach (var e in debitEntries)
        {
            sortOrder++;
            e.SortOrder = sortOrder;
            voucher.Entries.Add(e);
        }
        // The profit account is credited with the income total. With the numbers above, a debit of
        // 900 and a credit of 900 balance each other.
        if (totalDebit > 0)
        {
            sortOrder++;
            voucher.Entries.Add(new FinVoucherEntry
            {
                AccountId = profitAccount.Id,
                Summary = "结转收入",
                DebitAmount = 0,
                CreditAmount = totalDebit,
                SortOrder = sortOrder
            });
        }

        // Then profit debit, and expense account credit entries
        if (totalCredit > 0)
        {
            sortOrder++;
            // The profit account is then debited with the expense total, which offsets the expense
            // credit lines: 300 against 300. The voucher totals 1200 on each side.
            voucher.Entries.Add(new FinVoucherEntry
            {
                AccountId = profitAccount.Id,
                Summary = "结转费用",
                DebitAmount = totalCredit,
                CreditAmount = 0,
                SortOrder = sortOrder
            });
        }
        foreach (var e in creditEntries)
        {
            sortOrder++;
            e.SortOrder = sortOrder;
            voucher.Entries.Add(e);
        }

        // The totals are set before validation so that ValidateVoucher sees the voucher's totals.
        voucher.DebitTotal = voucher.Entries.Sum(e => e.DebitAmount);
        voucher.CreditTotal = voucher.Entries.Sum(e => e.CreditAmount);

        // When no account has a balance, the voucher has no entries and goes to ValidateVoucher
        // like any other.
        var valid = voucher.ValidateVoucher();
        if (!valid.IsValid) return valid;

        // The voucher is saved as Draft, so balances do not change until it is approved. Its
        // entries are written with SaveAsync, not with Utils.GetNextId and InsertAsync as in the
        // voucher save methods.
        await db.TransactionAsync("结转损益", async (d) =>
        {
            await d.SaveAsync(voucher);
            foreach (var entry in voucher.Entries)
            {
                entry.VoucherId = voucher.Id;
                await d.SaveAsync(entry);
            }
        });

        return Result.Success("结转损益凭证已生成：" + voucher.VoucherNo);
    }

    #endregion

    #region 辅助方法

    private async Task UpdateBalancesAsync(Known.Data.Database db, FinVoucher voucher)
    {
        // Balances are tied to the voucher's period. A voucher with no matching period changes no
        // balance.
        var period = await db.QueryByIdAsync<FinPeriod>(voucher.PeriodId);
        if (period == null) return;

        // Each account is recomputed once, even when several entries use it.
        var accountIds = voucher.Entries.Select(e => e.AccountId).Distinct().ToList();
        foreach (var accId in accountIds)
        {
            // A full recompute makes approving and unapproving symmetric, because nothing is added
            // or subtracted step by step.
            await RecomputeAccountBalanceAsync(db, accId, period);
        }
    }

    /// <summary>
    /// 根据该科目本期及当年所有已审核/已过账凭证分录重新汇总计算余额。
    /// 登账和弃审时调用，确保余额始终与凭证一致。
    /// </summary>
    private async Task RecomputeAccountBalanceAsync(Known.Data.Database db, string accountId, FinPeriod period)
    {
        var year = period.Year;
        var month = period.Month;

        // Load all approved/posted entries for this account in the current period
        var allVouchers = await db.QueryListAsync<FinVoucher>();
        // Period membership follows the voucher's PeriodId, not its date, unlike the cash reports.
        var periodVouchers = allVouchers.Where(v => v.PeriodId == period.Id
            && (v.Status == VoucherStatus.Approved || v.Status == VoucherStatus.Posted)).ToList();

        var voucherIds = periodVouchers.Select(v => v.Id).ToHashSet();

        // Only this account's entries are loaded, then narrowed to the period's approved or posted
        // vouchers.
        var entryCandidates = await db.QueryListAsync<FinVoucherEntry>(e => e.AccountId == accountId);
        var entries = entryCandidates.Where(e => voucherIds.Contains(e.VoucherId)).ToList();

        var totalDebit = entries.Sum(e => e.DebitAmount);
        var totalCredit = entries.Sum(e => e.CreditAmount);

        // Year cumulative: load all periods in the year
        var periods = await db.QueryListAsync<FinPeriod>(p => p.Year == year);
        // The year totals cover every period of the year, including months after this one.
        var periodIds = periods.Select(p => p.Id).ToHashSet();
        var allYearVouchers = allVouchers.Where(v => periodIds.Contains(v.PeriodId)
            && (v.Status == VoucherStatus.Approved || v.Status == VoucherStatus.Posted)).ToList();
        var yearVoucherIds = allYearVouchers.Select(v => v.Id).ToHashSet();

        // The year figures reuse the account's entries, narrowed to vouchers in the year's
        // periods.
        var yearEntries = entryCandidates.Where(e => yearVoucherIds.Contains(e.VoucherId)).ToList();

        var yearTotalDebit = yearEntries.Sum(e => e.DebitAmount);
        var yearTotalCredit = yearEntries.Sum(e => e.CreditAmount);

        // Load or create balance
        var balance = await db.QueryAsync<FinBalance>(b => b.AccountId == accountId && b.Year == year && b.Month == month);
        // A missing row is created for this month and seeded from last month's closing. An
        // existing row keeps its opening amounts.
        if (balance == null)
        {
            balance = new FinBalance
            {
                AccountId = accountId,
                Year = year,
                Month = month,
                PeriodId = period.Id,
                AppId = CurrentUser?.AppId,
                CompNo = CurrentUser?.CompNo
            };
            // Get opening balance from previous period
            int prevMonth = month == 1 ? 12 : month - 1;
            // January looks back to December of the previous year. With no earlier row, the
            // opening stays at zero.
            int prevYear = month == 1 ? year - 1 : year;
            var prevBal = await db.QueryAsync<FinBalance>(b => b.AccountId == accountId && b.Year == prevYear && b.Month == prevMonth);
            if (prevBal != null)
            {
                balance.OpeningDebit = prevBal.ClosingDebit;
                balance.OpeningCredit = prevBal.ClosingCredit;
            }
        }
        // Current and year totals are replaced outright, so repeated recomputes always give the
        // same figures.
        balance.CurrentDebit = totalDebit;
        balance.CurrentCredit = totalCredit;
        balance.YearDebit = yearTotalDebit;
        balance.YearCredit = yearTotalCredit;
        var account = await db.QueryByIdAsync<FinAccount>(accountId);
        // When the account row is missing, the closing amounts keep their earlier values.
        if (account != null)
        {
            if (account.Direction == "Debit")
            {
                // The net is kept on the debit side and moves to the credit side when negative.
                // Opening debit 500, current debit 200 and current credit 900 give −200, stored as
                // ClosingCredit 200 and ClosingDebit 0.
                balance.ClosingDebit = balance.OpeningDebit - balance.OpeningCredit + balance.CurrentDebit - balance.CurrentCredit;
                balance.ClosingCredit = 0;
                if (balance.ClosingDebit < 0) { balance.ClosingCredit = -balance.ClosingDebit; balance.ClosingDebit = 0; }
            }
            else
            {
                // Credit-direction accounts mirror the rule: the net sits on the credit side and a
                // negative result moves to the debit side.
                balance.ClosingCredit = balance.OpeningCredit - balance.OpeningDebit + balance.CurrentCredit - balance.CurrentDebit;
                balance.ClosingDebit = 0;
                if (balance.ClosingCredit < 0) { balance.ClosingDebit = -balance.ClosingCredit; balance.ClosingCredit = 0; }
            }
        }
        // SaveAsync stores the row, whether it was loaded or newly created.
        await db.SaveAsync(balance);
    }

    /// <summary>
    /// 批量导入凭证。导入的凭证将标记为草稿保存到数据库中。
    /// </summary>
    /// <param name="items">导入行数据，每组 GroupId 相同的将合并为一张凭证。</param>
    /// <param name="date">凭证日期。</param>
    /// <param name="typeId">凭证类型ID。</param>
    /// <returns>操作结果。</returns>
    public async Task<Result> ImportVouchersAsync(List<VoucherImportItem> items, DateTime date, string typeId)
    {
        if (items == null || items.Count == 0)
            return Result.Error("没有可导入的数据");

        // Only valid rows with a positive GroupId are imported. Each GroupId becomes one voucher,
        // in ascending GroupId order.
        var groups = items.Where(i => i.IsValid && i.GroupId > 0)
            .GroupBy(i => i.GroupId)
            .OrderBy(g => g.Key)
            .ToList();

        var db = Database;
        // The open period is looked up once and shared by every imported voucher. With none open,
        // PeriodId is null.
        var openPeriod = await db.QueryAsync<FinPeriod>(p => p.IsOpen && !p.IsClosed);

        // All groups are saved in one transaction.
        return await db.TransactionAsync("保存", async (d) =>
        {
            foreach (var group in groups)
            {
                // The number is "PZ", then the time to the second, then the GroupId padded to at
                // least three digits: 7 gives "007" and 1234 stays "1234".
                var voucher = new FinVoucher
                {
                    VoucherNo = $"PZ{DateTime.Now:yyyyMMddHHmmss}{group.Key:D3}",
                    VoucherDate = date,
                    VoucherTypeId = typeId,
                    PeriodId = openPeriod?.Id,
                    Status = VoucherStatus.Draft,
                    CreateBy = CurrentUser?.Name,
                    CreateTime = DateTime.Now
                };

                foreach (var item in group)
                {
                    voucher.Entries.Add(new FinVoucherEntry
                    {
                        AccountId = item.AccountId,
                        Summary = item.Summary,
                        DebitAmount = item.DebitAmount,
                        CreditAmount = item.CreditAmount
                    });
                }

                // The totals are summed from the imported lines before saving.
                voucher.DebitTotal = voucher.Entries.Sum(e => e.DebitAmount);
                voucher.CreditTotal = voucher.Entries.Sum(e => e.CreditAmount);

                // The header is saved first so that its Id can serve as each entry's VoucherId.
                await d.SaveAsync(voucher);
                for (int i = 0; i < voucher.Entries.Count; i++)
                {
                    var entry = voucher.Entries[i];
                    entry.Id = Utils.GetNextId();
                    entry.VoucherId = voucher.Id;
                    // Entries get new Ids and a SortOrder that follows their position in the
                    // group, starting at 1.
                    entry.SortOrder = i + 1;
                    await d.InsertAsync(entry);
                }
            }
        });
    }

    #endregion
}
