/*
 * Covers month-end work: profit-and-loss transfer, period closing, carrying balances forward and
 * reopening. SeedAsync opens one period and posts two approved vouchers on its first day: cash
 * 1001 debit 1000 against revenue 6001, and expense 6602 debit 300 against bank 1002. Each test
 * starts from those figures and checks vouchers, ledger balances and reports.
 */
using Finance.Entities;
using Finance.Services;

namespace Tests;

/// <summary>
/// January of the install year (next month in the same year): profit 1000 - 300 = 700, cash 1000 - 300.
/// </summary>
public class FinancePeriodTests
{
    private static async Task<(IFinanceService S, FinPeriod P, Dictionary<string, string> Ids)> SeedAsync(TestApp app, int month = 1)
    {
        var s = app.Get<IFinanceService>();
        var ids = await s.IdsAsync();
        // Picks the period of the given month; Single fails if none or several match.
        var p = (await s.QueryPeriodsAsync(Fin.Criteria(("Month", month)))).PageData.Single();
        await s.OpenPeriodAsync(p);
        await s.PostAsync(Fin.Voucher(ids, p.StartDate.Value, ("1001", 1000, 0), ("6001", 0, 1000)));
        await s.PostAsync(Fin.Voucher(ids, p.StartDate.Value, ("6602", 300, 0), ("1002", 0, 300)));
        return (s, p, ids);
    }

    private static async Task<FinVoucher> TransferAsync(IFinanceService s, FinPeriod p)
    {
        // Finds the generated voucher by its JZ- number prefix and reloads it by Id; Single
        // requires exactly one such voucher.
        var result = await s.TransferProfitLossAsync(p);
        Assert.True(result.IsValid, result.Message);
        return await s.GetVoucherAsync((await s.QueryVouchersAsync(Fin.Criteria())).PageData.Single(v => v.VoucherNo.StartsWith("JZ-")).Id);
    }

    private static async Task<FinPeriod> PeriodAsync(IFinanceService s, string id)
        => (await s.QueryPeriodsAsync(Fin.Criteria())).PageData.Single(x => x.Id == id);

    [Fact]
    public async Task TransferProfitLoss_CreatesDraftMovingPLTo4103_ThatZeroesPLWhenApproved()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, ids) = await SeedAsync(app);

        var voucher = await TransferAsync(s, p);

        // The transfer is a Draft dated at period end. Its totals are 1300 = 1000 revenue + 300
        // expense, each closed against 4103.
        Assert.Equal((VoucherStatus.Draft, p.Id, p.EndDate.Value, 1300m, 1300m), (voucher.Status, voucher.PeriodId, voucher.VoucherDate, voucher.DebitTotal, voucher.CreditTotal));
        Assert.Equal([(ids["6001"], 1000m, 0m), (ids["4103"], 0m, 1000m), (ids["4103"], 300m, 0m), (ids["6602"], 0m, 300m)],
            voucher.Entries.OrderBy(e => e.SortOrder).Select(e => (e.AccountId, e.DebitAmount, e.CreditAmount)));
        // Once approved, 4103 holds credit 700 (1000 - 300) and 6001 is zero. Assets 1000 - 300 =
        // 700 match the 700 on the liability side.
        await s.ApproveVoucherAsync(voucher);
        var (profit, revenue) = (await s.BalanceAsync(ids["4103"], p.Year, 1), await s.BalanceAsync(ids["6001"], p.Year, 1));
        Assert.Equal((0m, 700m, 0m, 0m), (profit.ClosingDebit, profit.ClosingCredit, revenue.ClosingDebit, revenue.ClosingCredit));
        var sheet = await s.GetBalanceSheetAsync(p.Year, 1);
        Assert.Equal((700m, 700m), (sheet.Sum(r => r.AssetEndBalance), sheet.Sum(r => r.LiabilityEndBalance)));
    }

    [Fact]
    public async Task TransferProfitLoss_RefusesPeriodWithoutPLBalances()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IFinanceService>();

        // With no vouchers there is nothing to transfer: the call fails and creates no voucher.
        Assert.False((await s.TransferProfitLossAsync(await s.GetOpenPeriodAsync())).IsValid);
        Assert.Empty((await s.QueryVouchersAsync(Fin.Criteria())).PageData);
    }

    [Fact]
    public async Task PeriodClosing_RefusesUnapprovedVouchers_ThenClosesAndCarriesBalancesToNextMonth()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, ids) = await SeedAsync(app);
        var transfer = await TransferAsync(s, p);

        // Closing requires every voucher in the period to be approved, here including the draft
        // transfer.
        Assert.Equal("期间内有未审核凭证，不能结账", (await s.PeriodClosingAsync(p)).Message);
        await s.ApproveVoucherAsync(transfer);
        var result = await s.PeriodClosingAsync(p);

        Assert.True(result.IsValid, result.Message);
        Assert.True((await PeriodAsync(s, p.Id)).IsClosed);
        // A closed period refuses a second close and a new transfer.
        Assert.Equal("期间已结账", (await s.PeriodClosingAsync(p)).Message);
        Assert.Equal("期间已结账，不能生成凭证", (await s.TransferProfitLossAsync(p)).Message);
        Assert.Equal(0, (await s.GetOpenPeriodAsync()).Year); // closing does not open the next period
        var (jan, feb) = (await s.BalanceAsync(ids["1001"], p.Year, 1), await s.BalanceAsync(ids["1001"], p.Year, 2));
        // February opens at January's closing 1000 with no current movement, and the year totals
        // carry over unchanged. 4103 opens with its 700 credit.
        Assert.Equal((1000m, 0m, 1000m), (feb.OpeningDebit, feb.CurrentDebit, feb.ClosingDebit));
        Assert.Equal((jan.YearDebit, jan.YearCredit), (feb.YearDebit, feb.YearCredit)); // no February activity yet
        Assert.Equal(700m, (await s.BalanceAsync(ids["4103"], p.Year, 2)).OpeningCredit);
        var byYear = (await s.QueryTrialBalanceAsync(Fin.Criteria(("Year", p.Year)))).PageData.Single(r => r.Code == "1001");
        Assert.Equal((1000m, 0m), (byYear.OpeningDebit, byYear.CurrentDebit)); // February's row, the latest
        // January cash flow: opening 0, ending 700 = 1000 cash - 300 bank.
        var cashFlow = (await s.GetCashFlowAsync(p.Year, 1)).ToDictionary(r => r.ItemName, r => r.CurrentAmount);
        Assert.Equal((0m, 700m), (cashFlow["加：期初现金及现金等价物余额"], cashFlow["六、期末现金及现金等价物余额"]));
    }

    [Fact]
    public async Task PeriodClosing_OfDecember_CarriesBalancesIntoNewYearWithYearTotalsAtZero()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, ids) = await SeedAsync(app, 12);

        // December is closed without a transfer, and both seeded vouchers are approved. January of
        // the next year opens at 1000 with year totals reset to 0.
        Assert.True((await s.PeriodClosingAsync(p)).IsValid);

        var jan = await s.BalanceAsync(ids["1001"], p.Year + 1, 1);
        Assert.Equal((1000m, 1000m, 0m, 0m), (jan.OpeningDebit, jan.ClosingDebit, jan.YearDebit, jan.YearCredit));
    }

    [Fact]
    public async Task AfterClosing_OpenedNextPeriodStartsFromCarriedBalances()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, ids) = await SeedAsync(app);
        await s.PeriodClosingAsync(p);
        var feb = (await s.QueryPeriodsAsync(Fin.Criteria(("Month", 2)))).PageData.Single();
        // Opening February after the close lets a voucher dated on its first day post into it.
        Assert.True((await s.OpenPeriodAsync(feb)).IsValid);

        var voucher = await s.PostAsync(Fin.Voucher(ids, feb.StartDate.Value, ("1001", 200, 0), ("1002", 100, 0), ("6001", 0, 300)));

        Assert.Equal(feb.Id, voucher.PeriodId);
        Assert.Equal([900m, 1000m], (await s.GetCashJournalAsync(p.Year, 2)).Select(r => r.Balance)); // 1000 - 300 + 200 + 100
        var (cash, bank) = (await s.BalanceAsync(ids["1001"], p.Year, 2), await s.BalanceAsync(ids["1002"], p.Year, 2));
        // Cash: year debit 1200 = January 1000 + February 200. Bank opens at 300 credit, and its
        // 100 debit leaves a closing credit of 200.
        Assert.Equal((1000m, 200m, 1200m, 1200m), (cash.OpeningDebit, cash.CurrentDebit, cash.ClosingDebit, cash.YearDebit));
        // the overdrawn debit account opens on the credit side, and its debit is set against that
        Assert.Equal((300m, 100m, 0m, 200m), (bank.OpeningCredit, bank.CurrentDebit, bank.ClosingDebit, bank.ClosingCredit));
    }

    [Fact]
    public async Task PeriodReopen_ReopensClosedPeriodOnly()
    {
        using var app = await TestApp.CreateAsync();
        var (s, p, _) = await SeedAsync(app);
        await s.PeriodClosingAsync(p);

        // Reopening clears IsClosed and makes this period the open one again. A second reopen and
        // an unknown period are each refused with their own message.
        var result = await s.PeriodReopenAsync(p);

        Assert.True(result.IsValid, result.Message);
        Assert.False((await PeriodAsync(s, p.Id)).IsClosed);
        Assert.Equal(p.Id, (await s.GetOpenPeriodAsync()).Id);
        Assert.Equal("期间未结账，无需反结账", (await s.PeriodReopenAsync(p)).Message);
        Assert.Equal("期间不存在", (await s.PeriodReopenAsync(new FinPeriod())).Message);
    }
}
