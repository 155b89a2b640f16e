/*
 * Exercises the setup data the finance module keeps: accounts, accounting periods and voucher
 * types. Each test starts from a freshly installed app and calls IFinanceService directly. It
 * checks the seeded counts, add and in-place edit, and the refusals the service returns as
 * messages rather than exceptions. Draft vouchers are posted only to mark an account or voucher
 * type as in use, since the checks count drafts as well.
 */
using Finance.Entities;
using Finance.Services;

namespace Tests;

public class FinanceAccountTests
{
    [Fact]
    public async Task Install_SeedsAccounts_AndSaveAccountFollowsParent_AndRefusesDuplicateCode()
    {
        using var app = await TestApp.CreateAsync();
        var service = app.Get<IFinanceService>();

        var accounts = await service.GetAccountsAsync();
        // Install seeds 32 accounts, and the later count in the edit test returns to 32 once the
        // added sub-account is deleted.
        Assert.Equal(32, accounts.Count);
        // The seeded accounts are top level, so the multi-column ledger offers the 11 P&L ones.
        Assert.Equal(11, accounts.Count(a => a.Level == 1 && a.CategoryId == "5"));

        var cash = accounts.Single(a => a.Code == "1001");
        // The new account passes only ParentId; Level and the parent's leaf flag must be derived
        // by SaveAccountAsync.
        var result = await service.SaveAccountAsync(new FinAccount { Code = "100101", Name = "人民币现金", ParentId = cash.Id, CategoryId = "1" });
        Assert.True(result.IsValid, result.Message);

        accounts = await service.GetAccountsAsync();
        Assert.Equal(cash.Level + 1, accounts.Single(a => a.Code == "100101").Level);
        Assert.False(accounts.Single(a => a.Code == "1001").IsLeaf);
        Assert.Equal("100101", Assert.Single((await service.GetAccountTreeAsync()).Single(t => t.Code == "1001").Children).Code);
        // Once 1001 has a child it is no longer offered in the account picker list.
        Assert.DoesNotContain(await service.GetAccountSelectsAsync(), a => a.Code == "1001");

        // A second 100101 is refused on its code alone, even without a parent or category.
        var duplicate = await service.SaveAccountAsync(new FinAccount { Code = "100101", Name = "重复" });
        Assert.False(duplicate.IsValid);
        Assert.Contains("已存在", duplicate.Message);
    }

    [Fact]
    public async Task EditAccount_InPlace_RefusesUsedCode_DeleteRefusesParentAndUsedAccount_DeletesFreeAccount()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IFinanceService>();
        var ids = await s.IdsAsync();
        await s.SaveAccountAsync(new FinAccount { Code = "100101", Name = "人民币现金", ParentId = ids["1001"], CategoryId = "1" });
        await s.PostAsync(Fin.Voucher(ids, ("1002", 10, 0), ("6001", 0, 10)), approve: false); // a draft is enough
        var accounts = (await s.GetAccountsAsync()).ToDictionary(a => a.Code);
        accounts["1002"].Name = "工行存款";
        Assert.True((await s.SaveAccountAsync(accounts["1002"])).IsValid);
        accounts["100101"].Code = "1002";
        // Changing an existing account's code to one another account holds is refused just like a
        // new duplicate. The code is set back afterwards so the later delete works on the real
        // account.
        Assert.Contains("已存在", (await s.SaveAccountAsync(accounts["100101"])).Message);
        accounts["100101"].Code = "100101";

        Assert.Contains("存在下级科目", (await s.DeleteAccountsAsync([accounts["1001"]])).Message);
        // The only use of 1002 is a draft voucher, yet deletion is still refused.
        Assert.Contains("已被凭证使用", (await s.DeleteAccountsAsync([accounts["1002"]])).Message);
        // An empty selection is refused rather than treated as nothing to do.
        Assert.False((await s.DeleteAccountsAsync([])).IsValid);
        Assert.True((await s.DeleteAccountsAsync([accounts["100101"]])).IsValid);

        var after = await s.GetAccountsAsync();
        Assert.Equal((32, "工行存款"), (after.Count, after.Single(a => a.Code == "1002").Name));
    }
}

public class FinancePeriodSetupTests
{
    [Fact]
    public async Task Install_OpensCurrentMonth_SavePeriodAddsAndEdits_OpenPeriodLeavesOnlyItOpen()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IFinanceService>();
        var open = await s.GetOpenPeriodAsync();
        // Install opens the period of the month the test runs in.
        Assert.Equal((DateTime.Today.Year, DateTime.Today.Month), (open.Year, open.Month));

        var added = new FinPeriod { Year = open.Year + 1, Month = 1, StartDate = new DateTime(open.Year + 1, 1, 1) };
        Assert.True((await s.SavePeriodAsync(added)).IsValid);
        added.IsAdjust = true;
        Assert.True((await s.SavePeriodAsync(added)).IsValid);
        // Fetched before any reopen, so it is a period of this year that is closed now and stays a
        // valid target later.
        var other = (await s.QueryPeriodsAsync(Fin.Criteria())).PageData.First(p => p.Year == open.Year && !p.IsOpen);
        Assert.True((await s.OpenPeriodAsync(added)).IsValid); // a period of another year closes this year's open one
        Assert.Equal(added.Id, (await s.GetOpenPeriodAsync()).Id);
        Assert.True((await s.OpenPeriodAsync(other)).IsValid);

        var periods = (await s.QueryPeriodsAsync(Fin.Criteria())).PageData;
        // Twelve periods of this year plus the one added for next year. The second save edited
        // that period in place, so there is still only one.
        Assert.Equal(13, periods.Count);
        Assert.True(Assert.Single(periods, p => p.Year == open.Year + 1).IsAdjust);
        Assert.Equal(other.Id, Assert.Single(periods, p => p.IsOpen).Id);
        Assert.Equal(other.Id, (await s.GetOpenPeriodAsync()).Id);
    }
}

public class FinanceVoucherTypeTests
{
    [Fact]
    public async Task VoucherTypes_SaveEditDelete_RefusesTypeInUse()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IFinanceService>();
        var added = new FinVoucherType { Code = "QT", Name = "其他凭证", SortOrder = 5 };
        Assert.True((await s.SaveVoucherTypeAsync(added)).IsValid);
        added.Name = "其他";
        Assert.True((await s.SaveVoucherTypeAsync(added)).IsValid);
        var types = await s.GetVoucherTypesAsync();
        // Four seeded types plus QT. The rename saved in place rather than adding a sixth.
        Assert.Equal((5, "其他"), (types.Count, types.Single(t => t.Code == "QT").Name));

        var jz = types.Single(t => t.Code == "JZ");
        var voucher = Fin.Voucher(await s.IdsAsync(), ("1001", 10, 0), ("6001", 0, 10));
        voucher.VoucherTypeId = jz.Id;
        // The draft is enough to mark JZ as used.
        await s.PostAsync(voucher, approve: false);

        Assert.Contains("已被使用", (await s.DeleteVoucherTypesAsync([jz])).Message);
        Assert.False((await s.DeleteVoucherTypesAsync([])).IsValid);
        Assert.True((await s.DeleteVoucherTypesAsync([added])).IsValid);
        // Only QT was removed, so the seeded four remain.
        Assert.Equal(4, (await s.GetVoucherTypesAsync()).Count);
    }
}
