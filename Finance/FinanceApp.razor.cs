/*
 * Holds the finance app's identity constants, its UI stylesheet setup and the seeding of data at
 * install time. OnInstall runs three separate checks against the database. Each check looks for
 * one marker record, and when the marker is missing it inserts a fixed set of rows: twelve
 * accounting periods for the current year, four voucher types and a chart of 32 accounts. Every
 * seeded row takes the app id from Config and the company number from the install info.
 */
using Finance.Entities;
using Known.Components;
using Known.Data;
using Known.Models;

namespace Finance;

/// <summary>
/// 财务管理系统应用程序类。
/// </summary>
public static class FinanceApp
{
    /// <summary>
    /// This is the finance app's fixed id, but OnInstall stamps rows with Config.App.Id, not with
    /// this constant.
    /// </summary>
    public const string AppId = "FINANCE";
    public const string AppName = "财务管理系统";

    /// <summary>
    /// 配置UI相关配置。
    /// </summary>
    public static void ConfigUI()
    {
        // The path is relative to the host, whereas AppModule uses the _content/Finance path of
        // the library's static assets.
        KStyleSheet.AddStyle("css/finance.css");
    }

    public static async Task OnInstall(Database db, InstallInfo info, SystemInfo sys)
    {
        // Both values are stamped on every seeded row, so the records belong to this app and this
        // company.
        var appId = Config.App.Id;
        var compNo = info.CompNo;
        // The time is read once, so every period row uses the same year and current month even if
        // the clock rolls over during the inserts.
        var now = DateTime.Now;

        // 初始化会计期间
        var period = await db.QueryAsync<FinPeriod>(p => p.Year == now.Year);
        // Periods are seeded only when no period row exists for the current year, so running
        // install again leaves existing periods untouched.
        if (period == null)
        {
            for (int m = 1; m <= 12; m++)
            {
                // Each month runs from day 1 to DaysInMonth, so February ends on the 28th or the
                // 29th depending on leap year. Only the row for the current month is opened, and
                // none is marked closed or as an adjustment period.
                await db.InsertAsync(new FinPeriod
                {
                    Year = now.Year,
                    Month = m,
                    StartDate = new DateTime(now.Year, m, 1),
                    EndDate = new DateTime(now.Year, m, DateTime.DaysInMonth(now.Year, m)),
                    IsOpen = m == now.Month,
                    IsClosed = false,
                    IsAdjust = false,
                    AppId = appId,
                    CompNo = compNo
                });
            }
        }

        // 初始化凭证类型
        var voucherType = await db.QueryAsync<FinVoucherType>(v => v.Code == "JZ");
        // Only code JZ is checked: if it exists, none of the four types is inserted, even when
        // others are missing.
        if (voucherType == null)
        {
            var types = new[] { ("JZ", "记账凭证"), ("SK", "收款凭证"), ("FK", "付款凭证"), ("ZZ", "转账凭证") };
            foreach (var (code, name) in types)
            {
                // SortOrder comes from the tuple's position, which is found by value equality and
                // gives 1 to 4. For example, ("SK", ...) sits at index 1 and gets 2.
                await db.InsertAsync(new FinVoucherType
                {
                    Code = code,
                    Name = name,
                    SortOrder = Array.IndexOf(types, (code, name)) + 1,
                    AppId = appId,
                    CompNo = compNo
                });
            }
        }

        // 初始化科目
        var existAccount = await db.QueryAsync<FinAccount>(a => a.Code == "1001");
        // Account 1001 is the marker for the whole chart, and its presence skips inserting all 32
        // accounts. CategoryId groups accounts 1 to 5 as assets, liabilities, equity, cost and
        // profit-and-loss, following the inline headings. Direction is the normal balance side, so
        // 1602, though in the asset group, is Credit.
        if (existAccount == null)
        {
            // 初始化常用科目
            var accounts = new FinAccount[]
            {
                // 资产
                new() { Code = "1001", Name = "库存现金", CategoryId = "1", Direction = "Debit", IsCash = true, SortOrder = 1, AppId = appId, CompNo = compNo },
                new() { Code = "1002", Name = "银行存款", CategoryId = "1", Direction = "Debit", IsBank = true, SortOrder = 2, AppId = appId, CompNo = compNo },
                new() { Code = "1122", Name = "应收账款", CategoryId = "1", Direction = "Debit", SortOrder = 3, AppId = appId, CompNo = compNo },
                new() { Code = "1221", Name = "其他应收款", CategoryId = "1", Direction = "Debit", SortOrder = 4, AppId = appId, CompNo = compNo },
                new() { Code = "1403", Name = "原材料", CategoryId = "1", Direction = "Debit", SortOrder = 5, AppId = appId, CompNo = compNo },
                new() { Code = "1405", Name = "库存商品", CategoryId = "1", Direction = "Debit", SortOrder = 6, AppId = appId, CompNo = compNo },
                new() { Code = "1601", Name = "固定资产", CategoryId = "1", Direction = "Debit", SortOrder = 7, AppId = appId, CompNo = compNo },
                new() { Code = "1602", Name = "累计折旧", CategoryId = "1", Direction = "Credit", SortOrder = 8, AppId = appId, CompNo = compNo },
                // 负债
                new() { Code = "2001", Name = "短期借款", CategoryId = "2", Direction = "Credit", SortOrder = 9, AppId = appId, CompNo = compNo },
                new() { Code = "2201", Name = "应付票据", CategoryId = "2", Direction = "Credit", SortOrder = 10, AppId = appId, CompNo = compNo },
                new() { Code = "2202", Name = "应付账款", CategoryId = "2", Direction = "Credit", SortOrder = 11, AppId = appId, CompNo = compNo },
                new() { Code = "2211", Name = "应付职工薪酬", CategoryId = "2", Direction = "Credit", SortOrder = 12, AppId = appId, CompNo = compNo },
                new() { Code = "2221", Name = "应交税费", CategoryId = "2", Direction = "Credit", SortOrder = 13, AppId = appId, CompNo = compNo },
                new() { Code = "2241", Name = "其他应付款", CategoryId = "2", Direction = "Credit", SortOrder = 14, AppId = appId, CompNo = compNo },
                // 权益
                new() { Code = "4001", Name = "实收资本", CategoryId = "3", Direction = "Credit", SortOrder = 15, AppId = appId, CompNo = compNo },
                new() { Code = "4002", Name = "资本公积", CategoryId = "3", Direction = "Credit", SortOrder = 16, AppId = appId, CompNo = compNo },
                new() { Code = "4101", Name = "盈余公积", CategoryId = "3", Direction = "Credit", SortOrder = 17, AppId = appId, CompNo = compNo },
                new() { Code = "4103", Name = "本年利润", CategoryId = "3", Direction = "Credit", SortOrder = 18, AppId = appId, CompNo = compNo },
                new() { Code = "4104", Name = "利润分配", CategoryId = "3", Direction = "Credit", SortOrder = 19, AppId = appId, CompNo = compNo },
                // 成本
                new() { Code = "5001", Name = "生产成本", CategoryId = "4", Direction = "Debit", SortOrder = 20, AppId = appId, CompNo = compNo },
                new() { Code = "5101", Name = "制造费用", CategoryId = "4", Direction = "Debit", SortOrder = 21, AppId = appId, CompNo = compNo },
                // 损益
                new() { Code = "6001", Name = "主营业务收入", CategoryId = "5", Direction = "Credit", SortOrder = 22, AppId = appId, CompNo = compNo },
                new() { Code = "6051", Name = "其他业务收入", CategoryId = "5", Direction = "Credit", SortOrder = 23, AppId = appId, CompNo = compNo },
                new() { Code = "6111", Name = "投资收益", CategoryId = "5", Direction = "Credit", SortOrder = 24, AppId = appId, CompNo = compNo },
                new() { Code = "6301", Name = "营业外收入", CategoryId = "5", Direction = "Credit", SortOrder = 25, AppId = appId, CompNo = compNo },
                new() { Code = "6401", Name = "主营业务成本", CategoryId = "5", Direction = "Debit", SortOrder = 26, AppId = appId, CompNo = compNo },
                new() { Code = "6402", Name = "其他业务成本", CategoryId = "5", Direction = "Debit", SortOrder = 27, AppId = appId, CompNo = compNo },
                new() { Code = "6601", Name = "销售费用", CategoryId = "5", Direction = "Debit", SortOrder = 28, AppId = appId, CompNo = compNo },
                new() { Code = "6602", Name = "管理费用", CategoryId = "5", Direction = "Debit", SortOrder = 29, AppId = appId, CompNo = compNo },
                new() { Code = "6603", Name = "财务费用", CategoryId = "5", Direction = "Debit", SortOrder = 30, AppId = appId, CompNo = compNo },
                new() { Code = "6711", Name = "营业外支出", CategoryId = "5", Direction = "Debit", SortOrder = 31, AppId = appId, CompNo = compNo },
                new() { Code = "6801", Name = "所得税费用", CategoryId = "5", Direction = "Debit", SortOrder = 32, AppId = appId, CompNo = compNo },
            };
            // Accounts are inserted one by one in array order, and each insert is awaited before
            // the next.
            foreach (var acc in accounts)
            {
                await db.InsertAsync(acc);
            }
        }
    }
}
