/*
 * Shows a read-only income statement for a chosen year and month, one row per item with its line
 * number, the period amount and the year-to-date amount. The table calls the local OnQueryAsync,
 * which turns the filters into a year and month and gets the whole report from the service. It
 * returns that report as one page, and the refresh action reruns it.
 */
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Finance.Pages;

[Route("/finance/income-statement")]
[Menu("CWBB", "利润表", "line-chart", 15)]
public class IncomeSheetPage : BaseTablePage<IncomeSheetItem>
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
        Table.AddQueryColumn(new ColumnInfo { Id = "Year", Name = "年份" });
        Table.AddQueryColumn(new ColumnInfo { Id = "Month", Name = "月份", Category = "1,2,3,4,5,6,7,8,9,10,11,12", IsQueryAll = true });
        // The default filters are today's year and month, so the first load shows the current
        // period.
        Table.DefaultQuery = new { Year = DateTime.Now.Year, Month = DateTime.Now.Month };
        Table.Column(c => c.ItemName).Width(200);
        Table.Column(c => c.LineNo).Width(50).Align("Center");
        // "N2" gives two decimals with culture group separators, e.g. 1234.5 as 1,234.50.
        Table.Column(c => c.CurrentAmount).Width(120).Align("Right").Template((RenderTreeBuilder b, IncomeSheetItem r) => b.Text(r.CurrentAmount.ToString("N2")));
        Table.Column(c => c.YearAmount).Width(120).Align("Right").Template((RenderTreeBuilder b, IncomeSheetItem r) => b.Text(r.YearAmount.ToString("N2")));
    }

    private async Task<PagingResult<IncomeSheetItem>> OnQueryAsync(PagingCriteria criteria)
    {
        var year = criteria.GetParameter<int>("Year");
        var month = criteria.GetParameter<int>("Month");
        // A value of zero or below falls back to today's; e.g. a year of 0 with Month 3 asks for
        // month 3 of the current year.
        if (year <= 0) year = DateTime.Now.Year;
        if (month <= 0) month = DateTime.Now.Month;
        var list = await Service.GetIncomeSheetAsync(year, month);
        // The total equals the row count since the whole list is one unpaged page.
        return new PagingResult<IncomeSheetItem>(list.Count, list);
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
