/*
 * Defines a routed, menu-listed table page for vouchers. Initialization fetches the finance
 * service and configures the table's query delegate, popup form and formatted columns. The New,
 * Edit and Delete actions pass service methods to the table. Edit and Delete refuse any voucher
 * that is not a draft.
 */
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;

namespace Finance.Pages;

/// <summary>
/// 凭证录入页面
/// </summary>
[Route("/finance/voucher-entry")]
[Menu("PZGL", "凭证录入", "edit", 4)]
public class VoucherEntryPage : BaseTablePage<FinVoucher>
{
    /// <summary>
    /// Assigned in OnInitPageAsync; every action below dereferences it, so they depend on
    /// initialization having run.
    /// </summary>
    private IFinanceService Service;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();

        Service = await CreateServiceAsync<IFinanceService>();

        // Inline editing is off; rows open in the VoucherForm popup, 900 wide.
        Table.EnableEdit = false;
        Table.FormType = typeof(VoucherForm);
        Table.Form = new FormInfo { Width = 900, SmallLabel = true };
        Table.OnQuery = Service.QueryVouchersAsync;

        Table.Column(c => c.VoucherNo).Width(130).Fixed("left");
        Table.Column(c => c.VoucherDate).Width(100).Template((b, r) => b.Text(r.VoucherDate.ToString("yyyy-MM-dd")));
        // N2 adds group separators and two decimals, e.g. 1234.5 becomes 1,234.50 under an en-US
        // culture.
        Table.Column(c => c.DebitTotal).Width(120).Align("right").Template((b, r) => b.Text(r.DebitTotal.ToString("N2")));
        Table.Column(c => c.CreditTotal).Width(120).Align("right").Template((b, r) => b.Text(r.CreditTotal.ToString("N2")));
        Table.Column(c => c.CreateBy).Width(80);
        Table.Column(c => c.CreateTime).Width(130).Template((b, r) => b.Text(r.CreateTime.ToString("yyyy-MM-dd HH:mm")));
        Table.Column(c => c.Status).Width(80).Align("center").Template((b, r) =>
        {
            // Unmatched statuses fall through to 未知 with an empty color.
            var (text, color) = r.Status switch
            {
                VoucherStatus.Draft => ("草稿", "orange"),
                VoucherStatus.Approved => ("已审核", "green"),
                VoucherStatus.Posted => ("已记账", "blue"),
                _ => ("未知", ""),
            };
            b.Tag(text, color);
        });
        Table.AddColumn(c => c.Note, false).Width(200);
    }

    [Action]
    public void New()
    {
        // 先构建完整对象，再一次性传给 NewForm，保证首次弹窗即携带单号和有效数据
        var voucher = new FinVoucher
        {
            VoucherDate = DateTime.Now,
            VoucherNo = $"PZ{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}",
            Entries =
            [
                new() { SortOrder = 1 },
                new() { SortOrder = 2 }
            ]
        };
        Table.NewForm(Service.SaveVoucherFileAsync, voucher);
    }

    [Action]
    public void Edit(FinVoucher row)
    {
        // Checked against the row's Status value before any form opens.
        if (row.Status != VoucherStatus.Draft)
        {
            UI.Warning("只有草稿凭证才能修改");
            return;
        }
        Table.EditForm(Service.SaveVoucherFileAsync, row);
    }

    [Action]
    public void Delete(FinVoucher row)
    {
        if (row.Status != VoucherStatus.Draft)
        {
            UI.Warning("只有草稿凭证才能删除");
            return;
        }
        // Same draft-only rule as Edit.
        Table.Delete(Service.DeleteVouchersAsync, row);
    }

    [Action(Name = "刷新", Icon = "reload")]
    public Task Refresh() => Table.RefreshAsync();
}
