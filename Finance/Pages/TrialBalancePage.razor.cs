/*
 * Shows a trial balance for a chosen year and month: each account's opening, current-period,
 * year-to-date and closing amounts, split into debit and credit. The query bar offers year and
 * month, both defaulting to today's, and each query or refresh goes straight to the service. The
 * table is read-only and unpaged, so every returned row shows at once.
 */
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;

namespace Finance.Pages;

[Route("/finance/trial-balance")]
[Menu("CWBB", "试算平衡表", "swap", 16)]
public class TrialBalancePage : BaseTablePage<TrialBalanceItem>
{
    private IFinanceService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IFinanceService>();

        Table.EnableEdit = false;
        Table.ShowPager = false;
        Table.ShowSetting = false;
        // Query parameters go straight to the service, so there is no client fallback for an empty
        // year as on the statement pages.
        Table.OnQuery = Service.QueryTrialBalanceAsync;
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
        // Without these defaults the first load would send no year or month to the service.
        Table.DefaultQuery = new { Year = DateTime.Now.Year, Month = DateTime.Now.Month };
        // Fixing Code to the left keeps the account visible while the eight amount columns scroll
        // horizontally.
        Table.Column(c => c.Code).Width(120).Fixed("left");
        Table.Column(c => c.Name).Width(150);
        // N2 prints amounts with group separators and two decimals, for example 1234.5 as
        // "1,234.50" under an English culture.
        Table.Column(c => c.OpeningDebit).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.OpeningDebit.ToString("N2")));
        Table.Column(c => c.OpeningCredit).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.OpeningCredit.ToString("N2")));
        Table.Column(c => c.CurrentDebit).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.CurrentDebit.ToString("N2")));
        Table.Column(c => c.CurrentCredit).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.CurrentCredit.ToString("N2")));
        Table.Column(c => c.YearDebit).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.YearDebit.ToString("N2")));
        Table.Column(c => c.YearCredit).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.YearCredit.ToString("N2")));
        Table.Column(c => c.ClosingDebit).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.ClosingDebit.ToString("N2")));
        Table.Column(c => c.ClosingCredit).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.ClosingCredit.ToString("N2")));
    }
    [Action(Name = "刷新", Icon = "reload")]
    public void Refresh()
    {
        // Refresh reruns the query with the values currently in the query bar.
        Table.RefreshAsync();
    }
}
