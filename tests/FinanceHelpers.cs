/*
 * Shortcuts the finance tests use to reach IFinanceService. They map account codes to Ids, build
 * vouchers from (code, debit, credit) lines, save and approve them, and fetch one account's
 * general ledger row for a month.
 */
using Finance.Entities;
using Finance.Services;

namespace Tests;

/// <summary>Builds vouchers and criteria as the pages do.</summary>
static class Fin
{
    /// <summary>
    /// Maps code to Id; a repeated code would throw in ToDictionary.
    /// </summary>
    public static async Task<Dictionary<string, string>> IdsAsync(this IFinanceService s)
        => (await s.GetAccountsAsync()).ToDictionary(a => a.Code, a => a.Id);

    /// <summary>One line per (account code, debit, credit); totals as the form sets them.</summary>
    public static FinVoucher Voucher(Dictionary<string, string> ids, DateTime date, params (string Code, decimal Debit, decimal Credit)[] lines)
    {
        // An unknown code throws KeyNotFoundException here. Totals are summed from the lines, so
        // whether they balance depends on the lines given.
        var v = new FinVoucher
        {
            VoucherDate = date,
            Entries = lines.Select(l => new FinVoucherEntry { AccountId = ids[l.Code], Summary = "摘要" + l.Code, DebitAmount = l.Debit, CreditAmount = l.Credit }).ToList()
        };
        v.DebitTotal = v.Entries.Sum(e => e.DebitAmount);
        v.CreditTotal = v.Entries.Sum(e => e.CreditAmount);
        return v;
    }

    public static FinVoucher Voucher(Dictionary<string, string> ids, params (string Code, decimal Debit, decimal Credit)[] lines)
        => Voucher(ids, DateTime.Today, lines);

    /// <summary>
    /// Saves and then approves unless approve is false. A failed save puts its message into the
    /// assertion.
    /// </summary>
    public static async Task<FinVoucher> PostAsync(this IFinanceService s, FinVoucher v, bool approve = true)
    {
        var result = await s.SaveVoucherAsync(v);
        Assert.True(result.IsValid, result.Message);
        Assert.True(!approve || (await s.ApproveVoucherAsync(v)).IsValid);
        return v;
    }

    public static PagingCriteria Criteria(params (string Id, object Value)[] query)
    {
        // PageSize 0, plus one SetQuery per pair.
        var criteria = new PagingCriteria { PageSize = 0 };
        foreach (var (id, value) in query)
            criteria.SetQuery(id, value);
        return criteria;
    }

    /// <summary>
    /// Null when the account has no row for that month.
    /// </summary>
    public static async Task<FinBalance> BalanceAsync(this IFinanceService s, string accountId, int year, int month)
        => (await s.QueryGeneralLedgerAsync(Criteria(("Year", year), ("Month", month)))).PageData.SingleOrDefault(b => b.AccountId == accountId);
}
