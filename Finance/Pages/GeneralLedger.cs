/*
 * Shows general ledger balances per year, month and account as a read-only, unpaged grid of
 * opening, current-period and closing debits and credits. The page adds no filters or default
 * query of its own. Which rows appear is decided wholly by the service's QueryGeneralLedgerAsync,
 * given the table's criteria.
 */
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Finance.Pages;

[Route("/finance/general-ledger")]
[Menu("ZBGL", "总账查询", "bars", 7)]
public class GeneralLedger : BaseTablePage<FinBalance>
{
    private IFinanceService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IFinanceService>();
        Table.EnableEdit = false;
        Table.ShowPager = false;
        // Service must already be set here, since binding a method group on a null reference
        // throws.
        Table.OnQuery = Service.QueryGeneralLedgerAsync;
        Table.Column(c => c.Year).Width(80).Align("center");
        Table.Column(c => c.Month).Width(60).Align("center");
        // AccountName is added with AddColumn, and the null-forgiving operator asserts its result
        // is present before Width is called.
        Table.AddColumn(c => c.AccountName)!.Width(150);
        // Each amount is shown with "N2", which gives two decimals and group separators in the
        // current culture, e.g. 1234.5 as 1,234.50 in an English culture.
        Table.Column(c => c.OpeningDebit).Width(120).Align("Right").Template((RenderTreeBuilder b, FinBalance r) => b.Text(r.OpeningDebit.ToString("N2")));
        Table.Column(c => c.OpeningCredit).Width(120).Align("Right").Template((RenderTreeBuilder b, FinBalance r) => b.Text(r.OpeningCredit.ToString("N2")));
        Table.Column(c => c.CurrentDebit).Width(120).Align("Right").Template((RenderTreeBuilder b, FinBalance r) => b.Text(r.CurrentDebit.ToString("N2")));
        Table.Column(c => c.CurrentCredit).Width(120).Align("Right").Template((RenderTreeBuilder b, FinBalance r) => b.Text(r.CurrentCredit.ToString("N2")));
        Table.Column(c => c.ClosingDebit).Width(120).Align("Right").Template((RenderTreeBuilder b, FinBalance r) => b.Text(r.ClosingDebit.ToString("N2")));
        Table.Column(c => c.ClosingCredit).Width(120).Align("Right").Template((RenderTreeBuilder b, FinBalance r) => b.Text(r.ClosingCredit.ToString("N2")));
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
