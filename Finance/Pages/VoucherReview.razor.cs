/*
 * Lists vouchers read-only for review, reusing the same service query and column layout as the
 * voucher list but without the approver columns. Approve works only on draft rows and UnApprove
 * only on approved rows; each checks the row status locally, asks for confirmation, then calls the
 * service. On a valid result it shows a success message and reloads the table, which is the only
 * way the new status appears; on an invalid one it shows the service's message and leaves the
 * table as it was.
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
    /// 凭证审核页面，支持审核与弃审操作。
    /// </summary>
    [Route("/finance/voucher-review")]
    [Menu("PZGL", "凭证审核", "check-circle", 6)]
    public class VoucherReview : BaseTablePage<FinVoucher>
    {
        /// <summary>
        /// Assigned in OnInitPageAsync; both status actions call through it.
        /// </summary>
        private IFinanceService Service = null!;

        /// <summary>
        /// 初始化表格配置，关闭编辑，列定义。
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
            // Bound after Service is created, since the delegate targets that instance.
            Table.OnQuery = Service.QueryVouchersAsync;

            Table.Column(c => c.VoucherNo).Width(130).Fixed("left");
            Table.Column(c => c.VoucherDate).Width(100).Template((b, r) => b.Text(r.VoucherDate.ToString("yyyy-MM-dd")));
            Table.AddColumn(c => c.VoucherTypeName, false).Width(80);
            Table.AddColumn(c => c.PeriodName, false).Width(80);
            Table.Column(c => c.DebitTotal).Width(120).Align("right").Template((b, r) => b.Text(r.DebitTotal.ToString("N2")));
            Table.Column(c => c.CreditTotal).Width(120).Align("right").Template((b, r) => b.Text(r.CreditTotal.ToString("N2")));
            Table.Column(c => c.CreateBy).Width(80);
            Table.Column(c => c.CreateTime).Width(130).Template((b, r) => b.Text(r.CreateTime.ToString("yyyy-MM-dd HH:mm")));
            Table.Column(c => c.Status).Width(80).Align("center").Template((b, r) =>
            {
                // Draft, Approved and Posted each get a label and color; any other value shows 未知
                // without a color.
                var (label, color) = r.Status switch
                {
                    VoucherStatus.Draft => ("草稿", "orange"),
                    VoucherStatus.Approved => ("已审核", "green"),
                    VoucherStatus.Posted => ("已记账", "blue"),
                    _ => ("未知", "")
                };
                b.Tag(label, color);
            });
            Table.AddColumn(c => c.Note, false).Width(200);
        }

        /// <summary>
        /// 审核凭证（仅草稿状态）。
        /// </summary>
        [Action(Name = "审核")]
        public async Task Approve(FinVoucher row)
        {
            // Only Draft may be approved; an Approved or Posted row gets a warning and no
            // confirmation dialog.
            if (row.Status != VoucherStatus.Draft)
            {
                UI.Warning("只有草稿凭证才能审核");
                return;
            }
            UI.Confirm("确定要审核此凭证吗？", async () =>
            {
                // Runs only after the user confirms; the service result, not the local status
                // check, decides success.
                var result = await Service.ApproveVoucherAsync(row);
                if (result.IsValid)
                {
                    UI.Success("审核成功");
                    await Table.RefreshAsync();
                }
                else
                {
                    UI.Error(result.Message);
                }
            });
        }

        /// <summary>
        /// 弃审凭证（仅已审核状态）。
        /// </summary>
        [Action(Name = "弃审")]
        public async Task UnApprove(FinVoucher row)
        {
            // Mirror of Approve: only Approved rows can be taken back, so Draft and Posted rows
            // are rejected here.
            if (row.Status != VoucherStatus.Approved)
            {
                UI.Warning("只有已审核凭证才能弃审");
                return;
            }
            UI.Confirm("确定要弃审此凭证吗？", async () =>
            {
                var result = await Service.UnApproveVoucherAsync(row);
                if (result.IsValid)
                {
                    UI.Success("弃审成功");
                    await Table.RefreshAsync();
                }
                else
                {
                    // The service's message is shown and the table is not refreshed, so the row
                    // keeps its displayed status.
                    UI.Error(result.Message);
                }
            });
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
