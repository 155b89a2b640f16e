/*
 * Each test builds a fresh app and seeds the same small month of vouchers through SeedAsync, then
 * checks one report against the hand totals in the class summary. SeedAsync first adds two
 * sub-accounts under 6602 and only then re-reads the code-to-id map, because the vouchers refer to
 * the new codes. It posts four approved vouchers out of date order and one draft. The reports must
 * then sort entries by date and leave the draft out. Some tests post one more approved voucher
 * after seeding to cover a case the seed lacks: lines that need summing, or a transfer between
 * cash accounts.
 */
using Finance.Entities;
using Finance.Services;

namespace Tests;

/// <summary>
/// Approved vouchers of the open month, entered out of date order, and a draft no report may count.
/// By hand: 1001 = 1000, 1002 = 5000 - 300 - 2000 = 2700, cash 3700; debits 8300; profit 1000 - 300 = 700.
/// </summary>
public class FinanceReportTests
{
    /// <summary>
    /// Returns the service, the open period and the code-to-id map so tests can post further
    /// vouchers against the same accounts. Voucher dates are offsets from the period's StartDate,
    /// so day numbers in the asserts assume the period starts on the 1st.
    /// </summary>
    private static async Task<(IFinanceService S, FinPeriod P, Dictionary<string, string> Ids)> SeedAsync(TestApp app)
    {
        var s = app.Get<IFinanceService>();
        var ids = await s.IdsAsync();
        await s.SaveAccountAsync(new FinAccount { Code = "660201", Name = "办公费", ParentId = ids["6602"], CategoryId = "5" });
        await s.SaveAccountAsync(new FinAccount { Code = "660202", Name = "差旅费", ParentId = ids["6602"], CategoryId = "5" });
        ids = await s.IdsAsync();
        var p = await s.GetOpenPeriodAsync();
        var d = p.StartDate.Value;
        await s.PostAsync(Fin.Voucher(ids, d, ("1001", 1000, 0), ("6001", 0, 1000)));
        await s.PostAsync(Fin.Voucher(ids, d.AddDays(2), ("1002", 5000, 0), ("4001", 0, 5000)));
        await s.PostAsync(Fin.Voucher(ids, d.AddDays(1), ("660201", 200, 0), ("660202", 100, 0), ("1002", 0, 300)));
        await s.PostAsync(Fin.Voucher(ids, d.AddDays(3), ("1601", 2000, 0), ("1002", 0, 2000)));
        // The draft credits 1001 with 50. A report that wrongly counts drafts would show cash 3650
        // and debits 8350 instead of 3700 and 8300.
        await s.PostAsync(Fin.Voucher(ids, d.AddDays(4), ("660201", 50, 0), ("1001", 0, 50)), approve: false);
        return (s, p, ids);
    }

    [Fact]
    public async Task GeneralLedger_ByYearAndMonth_HoldsBalancesOnEachAccountsSide()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, ids) = await SeedAsync(app);

        var rows = (await s.QueryGeneralLedgerAsync(Fin.Criteria(("Year", p.Year), ("Month", p.Month)))).PageData.ToDictionary(r => r.AccountId);

        // Seven accounts carry approved entries: 1001, 6001, 1002, 4001, 660201, 660202 and 1601.
        // The draft adds no account of its own, and 6602 gets no row.
        Assert.Equal(7, rows.Count);
        var bank = rows[ids["1002"]];
        // Bank: debit 5000, credit 300 + 2000 = 2300, so a debit-side closing balance of 2700 and
        // zero on the credit side.
        Assert.Equal(("银行存款", 5000m, 2300m, 2700m, 0m), (bank.AccountName, bank.CurrentDebit, bank.CurrentCredit, bank.ClosingDebit, bank.ClosingCredit));
        Assert.Equal((0m, 5000m), (rows[ids["4001"]].ClosingDebit, rows[ids["4001"]].ClosingCredit));
    }

    [Fact]
    public async Task DetailLedger_ByAccountId_ListsApprovedEntriesOnly()
    {
        using var app = await TestApp.CreateAsync();
        var (s, _, ids) = await SeedAsync(app);

        var cash = Assert.Single((await s.QueryDetailLedgerAsync(Fin.Criteria(("AccountId", ids["1001"])))).PageData);
        var bank = (await s.QueryDetailLedgerAsync(Fin.Criteria(("AccountId", ids["1002"])))).PageData;

        Assert.Equal(("库存现金", 1000m, 0m), (cash.AccountName, cash.DebitAmount, cash.CreditAmount));
        Assert.Equal((3, 5000m, 2300m), (bank.Count, bank.Sum(e => e.DebitAmount), bank.Sum(e => e.CreditAmount)));
    }

    [Fact]
    public async Task ChronologicalLedger_ListsApprovedEntriesInDateOrder()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, _) = await SeedAsync(app);

        var rows = (await s.QueryChronologicalLedgerAsync(Fin.Criteria(("Year", p.Year), ("Month", p.Month)))).PageData;

        // There are nine approved lines. Day 1 has the two cash-sale lines, day 2 the three
        // expense lines dated d+1, day 3 the capital voucher and day 4 the asset purchase. The
        // sort puts the d+1 voucher before the d+2 one even though it was posted after it.
        Assert.Equal([1, 1, 2, 2, 2, 3, 3, 4, 4], rows.Select(r => r.VoucherDate.Value.Day));
        Assert.Equal(["库存现金", "主营业务收入", "办公费"], rows.Take(3).Select(r => r.AccountName));
        Assert.Equal((8300m, 8300m), (rows.Sum(r => r.DebitAmount), rows.Sum(r => r.CreditAmount)));
        // p.Month % 12 + 1 is the next month number, wrapping 12 to 1 in the same year. Either way
        // no seeded voucher falls there.
        Assert.Empty((await s.QueryChronologicalLedgerAsync(Fin.Criteria(("Year", p.Year), ("Month", p.Month % 12 + 1)))).PageData);
    }

    [Fact]
    public async Task MultiColumn_ForParentAccount_GivesOneColumnPerSubAccount_RowsInDateOrder()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, ids) = await SeedAsync(app);
        // Both debit lines hit 660202 on day 1, so the multi-column row must add 50 + 30 into one
        // column, giving 80.
        await s.PostAsync(Fin.Voucher(ids, p.StartDate.Value, ("660202", 50, 0), ("660202", 30, 0), ("1001", 0, 80)));

        var result = await s.GetMultiColumnDataAsync(p.Year, p.Month, ids["6602"]);

        Assert.Equal(["办公费", "差旅费"], result.SubAccounts.Select(a => a.Name));
        // Day 1: 办公费 0, 差旅费 80, subtotal 80. Day 2: 200, 100, subtotal 300. The draft's day-5 line
        // to 660201 yields no row. VoucherDate comes back as a string in the row dictionary, hence
        // the parse.
        Assert.Equal([(1, 0m, 80m, 80m), (2, 200m, 100m, 300m)], result.Rows.Select(r =>
            (DateTime.Parse((string)r["VoucherDate"]).Day, (decimal)r["办公费"], (decimal)r["差旅费"], (decimal)r["SubTotal"])));
    }

    [Fact]
    public async Task CashJournal_RunsBalanceInDateOrder_WithCounterpartNames()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, _) = await SeedAsync(app);

        var rows = await s.GetCashJournalAsync(p.Year, p.Month);

        // One running balance across both cash accounts, 1001 and 1002, in date order: 1000, then
        // 1000 - 300 = 700, then 700 + 5000 = 5700, then 5700 - 2000 = 3700.
        Assert.Equal([(1000m, 0m, 1000m), (0m, 300m, 700m), (5000m, 0m, 5700m), (0m, 2000m, 3700m)], rows.Select(r => (r.DebitAmount, r.CreditAmount, r.Balance)));
        // The second line's counterparts are the two expense accounts, so their names are joined
        // with 、 in entry order.
        Assert.Equal(["主营业务收入", "办公费、差旅费"], rows.Take(2).Select(r => r.CounterpartName));
    }

    [Fact]
    public async Task TrialBalance_AsBalanceQueryPages_TotalsBalance_AndDefaultsToCurrentMonth()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, _) = await SeedAsync(app);

        var rows = (await s.QueryTrialBalanceAsync(Fin.Criteria(("Year", p.Year), ("Month", p.Month)))).PageData;

        Assert.Equal(34 + 1, rows.Count); // every account, then the total row
        var total = rows[^1];
        // Closing debits: 1001 1000 + 1002 2700 + 1601 2000 + 660201 200 + 660202 100 = 6000.
        // Closing credits: 6001 1000 + 4001 5000 = 6000. The month is the first of the year's
        // activity here, so the year columns equal the current ones.
        Assert.Equal(("合计", 8300m, 8300m, 8300m, 8300m, 6000m, 6000m), (total.Name, total.CurrentDebit, total.CurrentCredit, total.YearDebit, total.YearCredit, total.ClosingDebit, total.ClosingCredit));
        // With no Year or Month given the query must land on the seeded month, so the same 6000
        // comes back.
        Assert.Equal(6000m, (await s.QueryTrialBalanceAsync(Fin.Criteria())).PageData[^1].ClosingDebit);
    }

    [Fact]
    public async Task BalanceSheet_SetsAssetsAgainstLiabilitiesAndEquity()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, _) = await SeedAsync(app);

        var rows = await s.GetBalanceSheetAsync(p.Year, p.Month);

        Assert.Equal(2700m, rows.Single(r => r.AssetName == "银行存款").AssetEndBalance);
        // Assets are 1001 1000 + 1002 2700 + 1601 2000 = 5700. Begin balances are zero because
        // nothing was posted before this month.
        Assert.Equal((5700m, 0m), (rows.Sum(r => r.AssetEndBalance), rows.Sum(r => r.AssetBeginBalance)));
        Assert.Equal(5000m, rows.Sum(r => r.LiabilityEndBalance)); // the 700 profit is not yet carried to 4103
    }

    [Fact]
    public async Task IncomeSheet_RevenuePositive_ExpensesNegative_ThenNetProfit()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, _) = await SeedAsync(app);

        var rows = (await s.GetIncomeSheetAsync(p.Year, p.Month)).ToDictionary(r => r.ItemName);

        Assert.Equal((1000m, 1000m), (rows["主营业务收入"].CurrentAmount, rows["主营业务收入"].YearAmount));
        Assert.Equal((-200m, -100m, 700m, 700m), (rows["办公费"].CurrentAmount, rows["差旅费"].CurrentAmount, rows["净利润"].CurrentAmount, rows["净利润"].YearAmount));
    }

    [Fact]
    public async Task CashFlow_ClassifiesCashLines_AndSectionNetsAddUpToCashIncrease()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, ids) = await SeedAsync(app);
        await s.PostAsync(Fin.Voucher(ids, p.StartDate.Value, ("1002", 400, 0), ("1001", 0, 400))); // cash to bank: no flow

        var rows = (await s.GetCashFlowAsync(p.Year, p.Month)).ToDictionary(r => r.ItemName, r => r.CurrentAmount);

        Assert.Equal((1000m, 300m), (rows["销售商品、提供劳务收到的现金"], rows["支付其他与经营活动有关的现金"]));
        // Operating: in 1000, out 300, net 700. The 400 transfer from 1001 to 1002 appears in
        // neither figure.
        Assert.Equal((300m, 700m), (rows["经营活动现金流出小计"], rows["经营活动产生的现金流量净额"]));
        // Investing has only the 2000 paid for 1601, so its net is the negative of that outflow.
        Assert.Equal((2000m, -2000m), (rows["购建固定资产、无形资产和其他长期资产支付的现金"], rows["投资活动产生的现金流量净额"]));
        Assert.Equal((5000m, 5000m), (rows["吸收投资收到的现金"], rows["筹资活动产生的现金流量净额"]));
        // The cash increase 3700 = 700 - 2000 + 5000. With an opening balance of 0 it matches both
        // the closing cash in the journal and the end balance here.
        Assert.Equal((0m, 3700m, 3700m), (rows["加：期初现金及现金等价物余额"], rows["五、现金及现金等价物净增加额"], rows["六、期末现金及现金等价物余额"]));
    }
}
