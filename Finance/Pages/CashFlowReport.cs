/*
 * Shows the cash flow statement for one year and month as a single unpaged, read-only table of
 * line items with current-period and year amounts. The query controls start at the current year
 * and month, and each query fetches the whole statement from IFinanceService.
 */
using AntDesign;
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;

namespace Finance.Pages;

/// <summary>
/// 现金流量表页面。
/// </summary>
[Route("/finance/cash-flow")]
[Menu("CWBB", "现金流量表", "line-chart", 16)]
public class CashFlowReport : BaseTablePage<CashFlowStatementItem>
{
    private IFinanceService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IFinanceService>();

        this.Table.EnableEdit = false;
        this.Table.ShowPager = false;
        this.Table.ShowSetting = false;
        this.Table.OnQuery = OnQueryAsync;

        this.Table.AddQueryColumn(new ColumnInfo { Id = "Year", Name = "年份" });
        this.Table.AddQueryColumn(new ColumnInfo { Id = "Month", Name = "月份", Category = "1,2,3,4,5,6,7,8,9,10,11,12", IsQueryAll = true });
        this.Table.DefaultQuery = new { Year = DateTime.Now.Year, Month = DateTime.Now.Month };

        this.Table.Column(c => c.ItemName).Width(220);
        this.Table.Column(c => c.LineNo).Width(50).Align("Center");
        this.Table.Column(c => c.CurrentAmount).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.CurrentAmount.ToString("N2")));
        this.Table.Column(c => c.YearAmount).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.YearAmount.ToString("N2")));
    }

    /// <summary>
    /// A missing or non-positive year or month is replaced by the current one; for example, month 0
    /// during the third month of the year becomes 3. The whole list is wrapped as one page whose
    /// total equals its count, which matches the hidden pager.
    /// </summary>
    private async Task<PagingResult<CashFlowStatementItem>> OnQueryAsync(PagingCriteria criteria)
    {
        int year = criteria.GetParameter<int>("Year");
        int month = criteria.GetParameter<int>("Month");
        if (year <= 0) year = DateTime.Now.Year;
        if (month <= 0) month = DateTime.Now.Month;
        var list = await Service.GetCashFlowAsync(year, month);
        return new PagingResult<CashFlowStatementItem>(list.Count, list);
    }

    [Action(Name = "刷新", Icon = "reload")]
    public void Refresh() => this.Table.RefreshAsync();
}
