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
        Assert.Equal(32, accounts.Count);

        var cash = accounts.Single(a => a.Code == "1001");
        var result = await service.SaveAccountAsync(new FinAccount { Code = "100101", Name = "人民币现金", ParentId = cash.Id, CategoryId = "1" });
        Assert.True(result.IsValid, result.Message);

        accounts = await service.GetAccountsAsync();
        Assert.Equal(cash.Level + 1, accounts.Single(a => a.Code == "100101").Level);
        Assert.False(accounts.Single(a => a.Code == "1001").IsLeaf);

        var duplicate = await service.SaveAccountAsync(new FinAccount { Code = "100101", Name = "重复" });
        Assert.False(duplicate.IsValid);
        Assert.Contains("已存在", duplicate.Message);
    }
}
