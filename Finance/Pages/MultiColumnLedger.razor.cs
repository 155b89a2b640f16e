/*
 * Shows a read-only, unpaged list of voucher amounts for one parent account in one year and month.
 * It does this by flattening the service's multi-column result into one row per sub-account
 * amount. Initialization builds the query bar (parent account, year, month), sets its defaults,
 * and hands OnQueryAsync to the table, which calls it on every query or refresh. OnQueryAsync
 * falls back to the current year and month. It returns an empty result until a parent account is
 * chosen, then expands each result row across the sub-accounts.
 */
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;

namespace Finance.Pages;

[Route("/finance/multi-column-ledger")]
[Menu("ZBGL", "多栏账", "table", 11)]
public class MultiColumnLedger : BaseTablePage<FinVoucherEntry>
{
    private IFinanceService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IFinanceService>();

        Table.EnableEdit = false;
        Table.ShowPager = false;
        Table.ShowSetting = false;
        Table.OnQuery = OnQueryAsync;

        // 父级科目选择下拉框
        var accounts = await Service.GetAccountsAsync();
        // Only level-1 accounts with CategoryId "5" become parent options, and the select's
        // Category string is their comma-joined "Id:Name" pairs.
        var parents = accounts.Where(a => a.Level == 1 && a.CategoryId == "5").ToList();
        Table.AddQueryColumn(new Known.ColumnInfo
        {
            Id = "ParentAccountId",
            Name = "父级科目",
            Type = Known.FieldType.Select,
            Category = string.Join(",", parents.Select(a => $"{a.Id}:{a.Name}"))
        });
        Table.AddQueryColumn(new Known.ColumnInfo
        {
            Id = "Year",
            Name = "年份",
        });
        Table.AddQueryColumn(new Known.ColumnInfo
        {
            Id = "Month",
            Name = "月份",
            Category = "1,2,3,4,5,6,7,8,9,10,11,12",
            IsQueryAll = true,
        });
        // The parent account starts empty, so the first load shows no rows until the user picks
        // one.
        Table.DefaultQuery = new
        {
            Year = DateTime.Now.Year,
            Month = DateTime.Now.Month,
            ParentAccountId = ""
        };

        // A voucher with no date renders as empty text rather than failing the template.
        Table.Column(c => c.VoucherDate).Width(100).Template((b, r) => b.Text(r.VoucherDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.Column(c => c.VoucherNo).Width(130);
        Table.Column(c => c.AccountName).Width(150);
        Table.Column(c => c.Summary).Width(200);
        Table.Column(c => c.DebitAmount).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.DebitAmount.ToString("N2")));
        Table.Column(c => c.CreditAmount).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.CreditAmount.ToString("N2")));
    }

    private async Task<PagingResult<FinVoucherEntry>> OnQueryAsync(PagingCriteria criteria)
    {
        int year = criteria.GetParameter<int>("Year");
        int month = criteria.GetParameter<int>("Month");
        string parentAccountId = criteria.GetParameter<string>("ParentAccountId");

        // A year or month of zero or less is replaced by the current one before querying the
        // service.
        if (year <= 0) year = DateTime.Now.Year;
        if (month <= 0) month = DateTime.Now.Month;

        if (string.IsNullOrEmpty(parentAccountId))
            return new PagingResult<FinVoucherEntry>(0, new List<FinVoucherEntry>());

        var multiResult = await Service.GetMultiColumnDataAsync(year, month, parentAccountId);
        var entries = new List<FinVoucherEntry>();
        var accounts = await Service.GetAccountsAsync();
        var accountMap = accounts.ToDictionary(a => a.Id, a => a.Name);

        foreach (var row in multiResult.Rows)
        {
            foreach (var sub in multiResult.SubAccounts)
            {
                // A cell becomes an entry only if it exists, holds a boxed decimal, and is above
                // zero. For example, a row with sub-account values 100 and 0 yields one entry of
                // 100, and a non-decimal value is skipped.
                if (row.TryGetValue(sub.Name, out var value) && value is decimal d && d > 0)
                {
                    // An unparseable date becomes null, and every amount is shown as a debit with
                    // credit 0.
                    entries.Add(new FinVoucherEntry
                    {
                        VoucherDate = DateTime.TryParse(row.GetValueOrDefault("VoucherDate")?.ToString(), out var date) ? date : null,
                        VoucherNo = row.GetValueOrDefault("VoucherNo")?.ToString(),
                        AccountName = sub.Name,
                        Summary = row.GetValueOrDefault("Summary")?.ToString(),
                        DebitAmount = d > 0 ? d : 0,
                        CreditAmount = 0,
                    });
                }
            }
        }

        // The total is the entry count, which matches the list because paging is off.
        return new PagingResult<FinVoucherEntry>(entries.Count, entries);
    }
    [Action(Name = "刷新", Icon = "reload")]
    public void Refresh()
    {
        Table.RefreshAsync();
    }
}
