/*
 * Shows a read-only balance sheet for a chosen year and month, with an asset and a liability side
 * by side in each row, each with its line number and end and begin balances. Unlike the ledger
 * pages, the table calls a local OnQueryAsync. That method turns the filter values into a year and
 * month, asks the service for the whole report and wraps it as one page. The refresh action reruns
 * this query.
 */
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Finance.Pages;

[Route("/finance/balance-sheet")]
[Menu("CWBB", "资产负债表", "partition", 14)]
public class BalanceSheetPage : BaseTablePage<BalanceSheetItem>
{
    private IFinanceService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IFinanceService>();
        Table.EnableEdit = false;
        Table.ShowPager = false;
        Table.ShowSetting = false;
        // OnQueryAsync is an instance method of the page, so it reads Service when it is called,
        // not when it is bound.
        Table.OnQuery = OnQueryAsync;
        Table.AddQueryColumn(new ColumnInfo { Id = "Year", Name = "年份" });
        Table.AddQueryColumn(new ColumnInfo { Id = "Month", Name = "月份", Category = "1,2,3,4,5,6,7,8,9,10,11,12", IsQueryAll = true });
        Table.DefaultQuery = new { Year = DateTime.Now.Year, Month = DateTime.Now.Month };
        Table.Column(c => c.AssetName).Width(200);
        Table.Column(c => c.AssetLine).Width(50).Align("Center");
        // "N2" prints two decimals with culture group separators, e.g. 1234.5 becomes 1,234.50 in
        // an English culture.
        Table.Column(c => c.AssetEndBalance).Width(120).Align("Right").Template((RenderTreeBuilder b, BalanceSheetItem r) => b.Text(r.AssetEndBalance.ToString("N2")));
        Table.Column(c => c.AssetBeginBalance).Width(120).Align("Right").Template((RenderTreeBuilder b, BalanceSheetItem r) => b.Text(r.AssetBeginBalance.ToString("N2")));
        Table.Column(c => c.LiabilityName).Width(200);
        Table.Column(c => c.LiabilityLine).Width(50).Align("Center");
        Table.Column(c => c.LiabilityEndBalance).Width(120).Align("Right").Template((RenderTreeBuilder b, BalanceSheetItem r) => b.Text(r.LiabilityEndBalance.ToString("N2")));
        Table.Column(c => c.LiabilityBeginBalance).Width(120).Align("Right").Template((RenderTreeBuilder b, BalanceSheetItem r) => b.Text(r.LiabilityBeginBalance.ToString("N2")));
    }

    private async Task<PagingResult<BalanceSheetItem>> OnQueryAsync(PagingCriteria criteria)
    {
        // A year or month of zero or below falls back to today's value; e.g. Year 0 and Month 5
        // ask for month 5 of the current year.
        var year = criteria.GetParameter<int>("Year");
        var month = criteria.GetParameter<int>("Month");
        if (year <= 0) year = DateTime.Now.Year;
        if (month <= 0) month = DateTime.Now.Month;
        var list = await Service.GetBalanceSheetAsync(year, month);
        // The total equals the row count because the pager is hidden and the full list is a single
        // page.
        return new PagingResult<BalanceSheetItem>(list.Count, list);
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
