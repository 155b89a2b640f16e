/*
 * Lists detail ledger voucher entries as a read-only, unpaged grid whose rows come wholly from the
 * finance service. Before the grid is set up, every account is loaded and registered as the
 * AccountSelect code list. The hidden AccountId column refers to that list by category.
 */
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Finance.Pages;

[Route("/finance/detail-ledger")]
[Menu("ZBGL", "明细账", "unordered-list", 8)]
public class DetailLedger : BaseTablePage<FinVoucherEntry>
{
    private IFinanceService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IFinanceService>();
        // Codes are sorted by account code and their text is the code, a space and the name, e.g.
        // 1001 and Cash become "1001 Cash".
        Cache.AttachCodes((await Service.GetAccountsAsync()).OrderBy(a => a.Code).Select(a => new CodeInfo("AccountSelect", a.Id, a.Code + " " + a.Name)).ToList());
        Table.EnableEdit = false;
        Table.ShowPager = false;
        // Service is set first because binding its method group on a null reference throws.
        Table.OnQuery = Service.QueryDetailLedgerAsync;
        Table.Column(c => c.AccountId).Category("AccountSelect", true).Visible(false);
        Table.AddColumn(c => c.AccountName)!.Width(150);
        Table.Column(c => c.Summary).Width(200);
        Table.Column(c => c.DebitAmount).Width(120).Align("Right").Template((RenderTreeBuilder b, FinVoucherEntry r) => b.Text(r.DebitAmount.ToString("N2")));
        Table.Column(c => c.CreditAmount).Width(120).Align("Right").Template((RenderTreeBuilder b, FinVoucherEntry r) => b.Text(r.CreditAmount.ToString("N2")));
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
