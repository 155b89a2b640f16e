/*
 * Shows vouchers in a read-only table whose rows come from IFinanceService.QueryVouchersAsync,
 * with formatted date, amount and status columns. The service is created during page
 * initialization and is used afterwards by the query delegate and by Delete, so those paths depend
 * on OnInitPageAsync having finished. Delete refuses anything but draft vouchers before asking the
 * service. Import opens a dialog hosting VoucherImport, whose OnImported callback closes the
 * dialog and reloads the table.
 */
using System;
using System.Threading.Tasks;
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;

namespace Finance.Pages
{
    /// <summary>
    /// 凭证查询页面，带导入功能。
    /// </summary>
    [Route("/finance/vouchers")]
    [Menu("PZGL", "凭证查询", "search", 5)]
    public class VoucherList : BaseTablePage<FinVoucher>
    {
        /// <summary>
        /// Stays unset until OnInitPageAsync assigns it.
        /// </summary>
        private IFinanceService Service = null!;

        /// <summary>
        /// 初始化表格配置，关闭编辑，增加导入按钮。
        /// </summary>
        protected override async Task OnInitPageAsync()
        {
            await base.OnInitPageAsync();
            Service = await CreateServiceAsync<IFinanceService>();
            Table.EnableEdit = false;
            Table.FormType = typeof(VoucherForm);
            Table.Form = new()
            {
                Width = 900
            };
            // The method group is bound to the Service instance created just above, so this
            // assignment has to follow it.
            Table.OnQuery = Service.QueryVouchersAsync;
            // Adds the toolbar button with id Import and caption 导入; the Import method carries the
            // matching [Action(Name = "导入")].
            Table.Toolbar.AddAction("Import", "导入");

            Table.Column(c => c.VoucherNo).Width(130).Fixed("left");
            Table.Column(c => c.VoucherNo).Width(130).Fixed("left");
            Table.Column(c => c.VoucherDate).Width(100).Template((b, r) => b.Text(r.VoucherDate.ToString("yyyy-MM-dd")));
            Table.AddColumn(c => c.VoucherTypeName, false).Width(80);
            Table.AddColumn(c => c.PeriodName, false).Width(80);
            // N2 keeps two decimals with group separators, e.g. 1234.5 shows as 1,234.50 under a
            // culture using comma grouping and a dot decimal point.
            Table.Column(c => c.DebitTotal).Width(120).Align("right").Template((b, r) => b.Text(r.DebitTotal.ToString("N2")));
            Table.Column(c => c.CreditTotal).Width(120).Align("right").Template((b, r) => b.Text(r.CreditTotal.ToString("N2")));
            Table.Column(c => c.CreateBy).Width(80);
            Table.Column(c => c.CreateTime).Width(130).Template((b, r) => b.Text(r.CreateTime.ToString("yyyy-MM-dd HH:mm")));
            Table.Column(c => c.Status).Width(80).Align("center").Template((b, r) =>
            {
                // Any status outside the three listed values falls to the discard arm and shows 未知
                // with an empty color.
                var (label, color) = r.Status switch
                {
                    VoucherStatus.Draft => ("草稿", "orange"),
                    VoucherStatus.Approved => ("已审核", "green"),
                    VoucherStatus.Posted => ("已记账", "blue"),
                    _ => ("未知", "")
                };
                b.Tag(label, color);
            });
            Table.Column(c => c.ApprovedBy).Width(80);
            // A null ApprovedTime yields an empty cell through the ?. and ?? pair instead of a
            // formatted time.
            Table.Column(c => c.ApprovedTime).Width(130).Template((b, r) => b.Text(r.ApprovedTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
            Table.AddColumn(c => c.Note, false).Width(200);
        }

        /// <summary>
        /// 删除凭证（仅草稿状态）。
        /// </summary>
        [Action]
        public void Delete(FinVoucher row)
        {
            // Checked on the row as loaded in the table; approved or posted rows get a warning and
            // no service call.
            if (row.Status != VoucherStatus.Draft)
            {
                UI.Warning("只有草稿凭证才能删除");
                return;
            }
            Table.Delete(Service.DeleteVouchersAsync, row);
        }

        /// <summary>
        /// 导入凭证，打开批量导入对话框。
        /// </summary>
        [Action(Name = "导入")]
        public async Task Import()
        {
            var dialog = new DialogModel()
            {
                Title = "凭证批量导入",
                Width = 800
            };
            dialog.Content = b =>
            {
                b.Component<VoucherImport>()
                    .Set(c => c.OnImported, EventCallback.Factory.Create(this, async () =>
                    {
                        // The dialog is closed first, then the table is reloaded so newly imported
                        // rows appear.
                        await dialog.CloseAsync();
                        await Table.RefreshAsync();
                    }))
                    .Build();
            };
            UI.ShowDialog(dialog);
        }

        /// <summary>
        /// 刷新列表。
        /// </summary>
        [Action(Name = "刷新", Icon = "reload")]
        public void Refresh()
        {
            Table.RefreshAsync();
        }
    }
}
