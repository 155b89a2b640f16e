/*
 * Tests RenvaNoService's generic table helpers on RnMonthRow, a table with a YearMouth month
 * string in yyyy-MM form and a Dept column. SetupAsync creates the table and inserts rows dated a
 * number of months back, each titled with that number and its department so results can be told
 * apart. NowAsync wraps QueryNowAsync with the table name, month field, RnPerm dictionary category
 * and department field that every query here shares. The tests cover saving with a file, the month
 * fallback, deleting a month and per-department visibility.
 */
using Known.Entities;
using RenvaNo.Services;

namespace Tests;

/// <summary>A table with a month field, as RenvaNoService's callers have.</summary>
public class RnMonthRow : EntityBase
{
    /// <summary>
    /// Month as yyyy-MM; this is the field the service's month queries and month delete work on.
    /// </summary>
    public string YearMouth { get; set; }
    public string Dept { get; set; }
    public string Title { get; set; }
    public string Photo { get; set; }
}

public class RenvaNoServiceTests
{
    /// <summary>
    /// Month(0) is the current month and Month(12) the same month one year earlier.
    /// </summary>
    static string Month(int back) => DateTime.Now.AddMonths(-back).ToString("yyyy-MM");

    static async Task<IRenvaNoService> SetupAsync(TestApp app, params (int Back, string Dept)[] rows)
    {
        var db = new Database();
        await db.CreateTableAsync<RnMonthRow>();
        foreach (var (back, dept) in rows)
            await db.InsertAsync(new RnMonthRow { YearMouth = Month(back), Dept = dept, Title = $"{back}{dept}" });
        return app.Get<IRenvaNoService>();
    }

    static Task<PagingResult<RnMonthRow>> NowAsync(IRenvaNoService s, PagingCriteria c = null)
        => s.QueryNowAsync<RnMonthRow>(c ?? new PagingCriteria { PageSize = 0 }, nameof(RnMonthRow), "YearMouth", "RnPerm", "Dept");

    [Fact]
    public async Task SaveEntity_WithFile_QueryAll_DeleteMEntitiesRemovesRowsAndFiles()
    {
        using var app = await TestApp.CreateAsync();
        var s = await SetupAsync(app);
        var row = new RnMonthRow { YearMouth = Month(0), Title = "附件" };
        // The file list is keyed by the Photo field, and SaveEntityAsync is told that field and
        // the table name so it can store the file and write the row's Id into Photo, as checked
        // below.
        var info = new UploadInfo<RnMonthRow>(row) { Files = { ["Photo"] = [new FileDataInfo { Name = "a.txt", Bytes = [1, 2] }] } };
        Assert.True((await s.SaveEntityAsync(info, "Photo", nameof(RnMonthRow))).IsValid);
        Assert.True((await s.SaveEntityAsync(new UploadInfo<RnMonthRow>(new RnMonthRow { YearMouth = Month(1), Title = "无附件" }))).IsValid);

        var all = await s.QueryAllAsync<RnMonthRow>(new PagingCriteria(), nameof(RnMonthRow), "YearMouth", "RnPerm", "Dept");
        Assert.Equal(2, all.TotalCount);
        Assert.Equal(row.Id, all.PageData.Single(r => r.Title == "附件").Photo);
        // The stored SysFile path is mapped to its location on disk so the file's existence can be
        // checked.
        var path = Config.GetUploadPath(Assert.Single(await new Database().QueryListAsync<SysFile>(f => f.BizId == row.Id)).Path);
        Assert.True(System.IO.File.Exists(path));

        // Deleting an empty list is refused; deleting both rows also removes the SysFile record
        // and the file on disk, so rows plus files add up to zero.
        Assert.False((await s.DeleteMEntitiesAsync(new List<RnMonthRow>())).IsValid);
        Assert.True((await s.DeleteMEntitiesAsync(all.PageData)).IsValid);
        Assert.Equal(0, (await NowAsync(s)).TotalCount + await new Database().CountAsync<SysFile>());
        Assert.False(System.IO.File.Exists(path));
    }

    [Fact]
    public async Task QueryNow_RollsBackToLatestMonthWithData_UpToTwelveMonths_OrGivenMonth()
    {
        using var app = await TestApp.CreateAsync();
        // No rows fall in the current or previous month, so QueryNowAsync falls back to the latest
        // month that has data, two months back, and returns both of its rows.
        var s = await SetupAsync(app, (2, "A"), (2, "B"), (3, "A"), (12, "A"));
        var c = new PagingCriteria { PageSize = 0 };
        var now = await NowAsync(s, c);
        Assert.Equal(new[] { "2A", "2B" }, now.PageData.Select(r => r.Title).Order());
        // After the fallback the YearMouth parameter reads back empty.
        Assert.Equal("", c.GetParameter<string>("YearMouth"));
        // An explicit YearMouth queries exactly that month, with no fallback.
        c.SetQuery("YearMouth", Month(3));
        Assert.Equal("3A", Assert.Single((await NowAsync(s, c)).PageData).Title);

        // Only the row twelve months back is left, and the fallback does not reach that far, so
        // the result is empty.
        await new Database().ExecuteAsync("delete from RnMonthRow where YearMouth<>@m", new { m = Month(12) });
        Assert.Empty((await NowAsync(s)).PageData);
    }

    [Fact]
    public async Task DeleteMonth_DeletesThatMonthOfThisYear_RefusesBadMonthOrTable()
    {
        using var app = await TestApp.CreateAsync();
        var s = await SetupAsync(app, (0, "A"), (0, "B"), (12, "A"));
        // Both current-month rows are deleted; the row twelve months back has the same month
        // number but lies in the previous year, so it stays.
        Assert.Equal("已删除 2 条记录。", (await s.DeleteMonthAsync(nameof(RnMonthRow), DateTime.Now.Month)).Message);
        Assert.Equal("12A", Assert.Single((await new Database().QueryListAsync<RnMonthRow>())).Title);
        Assert.Equal("月份无效", (await s.DeleteMonthAsync(nameof(RnMonthRow), 13)).Message);
        // A name containing SQL punctuation is refused before any query runs.
        Assert.Equal("表名无效", (await s.DeleteMonthAsync("RnMonthRow;--", 1)).Message);
        // A well-formed name of a table that does not exist also fails.
        Assert.False((await s.DeleteMonthAsync("NoSuchTable", 1)).IsValid);
    }

    [Fact]
    public async Task Permission_AdminSeesAll_DeptUserOwnDept_WhitelistedDeptAll_NoDeptNothing()
    {
        using var app = await TestApp.CreateAsync();
        // One row belongs to 销售部 and two to 研发部; the RnPerm dictionary entry makes 销售部 a
        // department that sees every row.
        var s = await SetupAsync(app, (0, "销售部"), (0, "研发部"), (0, "研发部"));
        var db = new Database();
        var sales = new SysOrganization { Code = "S", Name = "销售部" };
        var dev = new SysOrganization { Code = "D", Name = "研发部" };
        await db.InsertAsync(sales);
        await db.InsertAsync(dev);
        var part = new SysOrganization { Code = "P", Name = "销售" };
        await db.InsertAsync(part);
        await db.InsertAsync(new SysDictionary { Category = "RnPerm", Name = "销售部" });

        // CountAs resolves a new service and, for anyone but admin, replaces its current user with
        // one in the given organization; every call filters Dept on 销售部.
        async Task<int> CountAs(string orgNo)
        {
            var svc = app.Get<IRenvaNoService>();
            if (orgNo != "admin")
                ((ServiceBase)svc).Context.CurrentUser = new UserInfo { Id = "u", UserName = "u", OrgNo = orgNo };
            var c = new PagingCriteria { PageSize = 0 };
            c.SetQuery("Dept", "销售部");
            return (await NowAsync(svc, c)).TotalCount;
        }

        Assert.Equal(3, await CountAs("admin"));
        // Admin sees all 3 despite the filter, while a 研发部 user is held to the 2 rows of their own
        // department.
        Assert.Equal(2, await CountAs(dev.Id));
        Assert.Equal(3, await CountAs(sales.Id));
        Assert.Equal(0, await CountAs(part.Id)); // "销售" is only part of the whitelisted "销售部"
        // A user without an organization sees no rows.
        Assert.Equal(0, await CountAs(null));
    }
}
