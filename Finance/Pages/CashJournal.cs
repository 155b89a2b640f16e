/*
 * Lists cash journal rows for a chosen year and month, with debit, credit and balance columns, in
 * one unpaged, read-only table. Querying goes through the page's own OnQueryAsync, which fills in
 * missing period values before asking IFinanceService for the rows.
 */
using AntDesign;
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;

namespace Finance.Pages;

/// <summary>
/// 现金日记账页面。
/// </summary>
[Route("/finance/cash-journal")]
[Menu("ZBGL", "现金日记账", "credit-card", 12)]
public class CashJournal : BaseTablePage<CashJournalItem>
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

        // A null voucher date renders as an empty cell instead of a placeholder date.
        this.Table.Column(c => c.VoucherDate).Width(100)
            .Template((b, r) => b.Text(r.VoucherDate?.ToString("yyyy-MM-dd") ?? ""));
        this.Table.Column(c => c.VoucherNo).Width(130);
        this.Table.Column(c => c.AccountName).Width(120);
        this.Table.Column(c => c.Summary).Width(200);
        this.Table.Column(c => c.CounterpartName).Width(150);
        // Amounts use the N2 format, with thousands grouping and two decimals under the current
        // culture; for example, 1234.5 shows as 1,234.50 in an English culture.
        this.Table.Column(c => c.DebitAmount).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.DebitAmount.ToString("N2")));
        this.Table.Column(c => c.CreditAmount).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.CreditAmount.ToString("N2")));
        this.Table.Column(c => c.Balance).Width(120).Align("Right")
            .Template((b, r) => b.Text(r.Balance.ToString("N2")));
    }

    /// <summary>
    /// A year or month of zero or less becomes the current one, and the full list is returned as a
    /// single page sized to its count.
    /// </summary>
    private async Task<PagingResult<CashJournalItem>> OnQueryAsync(PagingCriteria criteria)
    {
        int year = criteria.GetParameter<int>("Year");
        int month = criteria.GetParameter<int>("Month");
        if (year <= 0) year = DateTime.Now.Year;
        if (month <= 0) month = DateTime.Now.Month;
        var list = await Service.GetCashJournalAsync(year, month);
        return new PagingResult<CashJournalItem>(list.Count, list);
    }

    [Action(Name = "刷新", Icon = "reload")]
    public void Refresh() => this.Table.RefreshAsync();
}
