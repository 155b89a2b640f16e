/*
 * Shows a read-only trial balance for one year and month as a single unpaged grid of debit and
 * credit amounts, with every row supplied by the finance service. All setup happens once in
 * OnInitPageAsync, which creates the service, wires the query, adds the year and month filters and
 * defines the columns. The refresh action later reruns that same query.
 */
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Finance.Pages;

[Route("/finance/balance-query")]
[Menu("ZBGL", "科目余额表", "table", 9)]
public class BalanceQuery : BaseTablePage<TrialBalanceItem>
{
    /// <summary>
    /// Assigned in OnInitPageAsync; the null-forgiving initializer only silences the nullable
    /// warning until then.
    /// </summary>
    private IFinanceService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        // Must come before the OnQuery assignment, because binding the method group
        // Service.QueryTrialBalanceAsync captures the current instance and would throw on a null
        // Service.
        Service = await CreateServiceAsync<IFinanceService>();
        Table.EnableEdit = false;
        Table.ShowPager = false;
        Table.OnQuery = Service.QueryTrialBalanceAsync;
        Table.AddQueryColumn(new ColumnInfo { Id = "Year", Name = "年份" });
        Table.AddQueryColumn(new ColumnInfo { Id = "Month", Name = "月份", Category = "1,2,3,4,5,6,7,8,9,10,11,12", IsQueryAll = true });
        // The filters start at today's year and month, so the first load shows the current period.
        Table.DefaultQuery = new { Year = DateTime.Now.Year, Month = DateTime.Now.Month };
        Table.Column(c => c.Code).Width(120).Fixed("left");
        Table.Column(c => c.Name).Width(150);
        // Amounts are formatted with "N2", two decimals with group separators under the current
        // culture, e.g. 1234.5 shows as 1,234.50 in an English culture.
        Table.Column(c => c.OpeningDebit).Width(120).Align("Right").Template((RenderTreeBuilder b, TrialBalanceItem r) => b.Text(r.OpeningDebit.ToString("N2")));
        Table.Column(c => c.OpeningCredit).Width(120).Align("Right").Template((RenderTreeBuilder b, TrialBalanceItem r) => b.Text(r.OpeningCredit.ToString("N2")));
        Table.Column(c => c.CurrentDebit).Width(120).Align("Right").Template((RenderTreeBuilder b, TrialBalanceItem r) => b.Text(r.CurrentDebit.ToString("N2")));
        Table.Column(c => c.CurrentCredit).Width(120).Align("Right").Template((RenderTreeBuilder b, TrialBalanceItem r) => b.Text(r.CurrentCredit.ToString("N2")));
        Table.Column(c => c.YearDebit).Width(120).Align("Right").Template((RenderTreeBuilder b, TrialBalanceItem r) => b.Text(r.YearDebit.ToString("N2")));
        Table.Column(c => c.YearCredit).Width(120).Align("Right").Template((RenderTreeBuilder b, TrialBalanceItem r) => b.Text(r.YearCredit.ToString("N2")));
        Table.Column(c => c.ClosingDebit).Width(120).Align("Right").Template((RenderTreeBuilder b, TrialBalanceItem r) => b.Text(r.ClosingDebit.ToString("N2")));
        Table.Column(c => c.ClosingCredit).Width(120).Align("Right").Template((RenderTreeBuilder b, TrialBalanceItem r) => b.Text(r.ClosingCredit.ToString("N2")));
    }

    /// <summary>
    /// 刷新。
    /// </summary>
    [Action(Name = "刷新", Icon = "reload")]
    public void Refresh()
    {
        Table.RefreshAsync();
    }
}
