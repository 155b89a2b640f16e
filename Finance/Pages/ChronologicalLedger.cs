/*
 * Lists voucher entries for a chosen year and month as a read-only table with the pager hidden,
 * showing debit and credit amounts to two decimals.
 */
using AntDesign;
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;

namespace Finance.Pages;

/// <summary>
/// 序时账页面。
/// </summary>
[Route("/finance/chronological-ledger")]
[Menu("ZBGL", "序时账", "clock-circle", 10)]
public class ChronologicalLedger : BaseTablePage<FinVoucherEntry>
{
    private IFinanceService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IFinanceService>();

        this.Table.EnableEdit = false;
        this.Table.ShowPager = false;
        // Bound straight to the service, so no local fallback for a missing year or month is
        // applied here and the criteria reach the service unchanged. Service must already be
        // assigned when this delegate is created.
        this.Table.OnQuery = Service.QueryChronologicalLedgerAsync;

        this.Table.AddQueryColumn(new ColumnInfo { Id = "Year", Name = "年份" });
        this.Table.AddQueryColumn(new ColumnInfo { Id = "Month", Name = "月份", Category = "1,2,3,4,5,6,7,8,9,10,11,12", IsQueryAll = true });
        this.Table.DefaultQuery = new { Year = DateTime.Now.Year, Month = DateTime.Now.Month };

        // A null voucher date shows as an empty cell.
        this.Table.AddColumn(c => c.VoucherDate, false).Width(100).Template((b, r) => b.Text(r.VoucherDate?.ToString("yyyy-MM-dd") ?? ""));
        this.Table.AddColumn(c => c.VoucherNo, false).Width(130);
        this.Table.AddColumn(c => c.AccountName, false).Width(150);
        this.Table.Column(c => c.Summary).Width(200);
        this.Table.Column(c => c.DebitAmount).Width(120).Align("Right").Template((b, r) => b.Text(r.DebitAmount.ToString("N2")));
        this.Table.Column(c => c.CreditAmount).Width(120).Align("Right").Template((b, r) => b.Text(r.CreditAmount.ToString("N2")));
    }

    [Action(Name = "刷新", Icon = "reload")]
    public void Refresh() => this.Table.RefreshAsync();
}
