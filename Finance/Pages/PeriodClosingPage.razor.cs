/*
 * Lists accounting periods with a closed or unclosed tag and offers per-row actions to close a
 * period, transfer its profit and loss, or reopen it. Each action first checks IsClosed and warns
 * without calling the service when the period is in the wrong state. The service call runs only
 * inside the confirmation callback, and its result picks a success or error message.
 */
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Finance.Pages;

[Route("/finance/period-closing")]
[Menu("QMCL", "期末结转", "double-right", 18)]
public class PeriodClosingPage : BaseTablePage<FinPeriod>
{
    private IFinanceService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IFinanceService>();

        Table.EnableEdit = false;
        Table.ShowPager = false;
        // The service's QueryPeriodsAsync is used directly, so the query runs with no client-side
        // changes to the criteria.
        Table.OnQuery = Service.QueryPeriodsAsync;
        Table.Column(c => c.Year).Width(80).Align("center");
        Table.Column(c => c.Month).Width(60).Align("center");
        Table.Column(c => c.IsClosed).Width(90).Align("center").Template((b, r) =>
            b.Tag(r.IsClosed ? "已结账" : "未结账", r.IsClosed ? "blue" : "orange"));
    }

    [Action]
    public async Task ClosePeriod(FinPeriod row)
    {
        if (row.IsClosed)
        {
            UI.Warning("该期间已结账");
            return;
        }
        // The action returns as soon as the dialog is shown; closing and refreshing happen only if
        // the user confirms.
        UI.Confirm($"确定要结账 {row.Year}年{row.Month}月 吗？", async () =>
        {
            var result = await Service.PeriodClosingAsync(row);
            if (result.IsValid)
            {
                UI.Success("结账成功");
                // Refreshing reloads the rows so the tag shows the new closed state.
                await Table.RefreshAsync();
            }
            else
            {
                UI.Error(result.Message);
            }
        });
    }

    [Action]
    public async Task TransferProfitLoss(FinPeriod row)
    {
        if (row.IsClosed)
        {
            UI.Warning("该期间已结账");
            return;
        }
        // Profit and loss transfer is also refused for closed periods. On success it shows the
        // service's own message and leaves the table as it is.
        UI.Confirm($"确定要结转 {row.Year}年{row.Month}月 的损益吗？", async () =>
        {
            var result = await Service.TransferProfitLossAsync(row);
            if (result.IsValid)
            {
                UI.Success(result.Message);
            }
            else
            {
                UI.Error(result.Message);
            }
        });
    }
    [Action(Name = "刷新", Icon = "reload")]
    public void Refresh()
    {
        Table.RefreshAsync();
    }

    [Action]
    public async Task ReopenPeriod(FinPeriod row)
    {
        // Reopening uses the opposite guard, so only periods already marked closed reach the
        // service.
        if (!row.IsClosed)
        {
            UI.Warning("该期间未结账");
            return;
        }
        UI.Confirm($"确定要反结账 {row.Year}年{row.Month}月 吗？", async () =>
        {
            var result = await Service.PeriodReopenAsync(row);
            if (result.IsValid)
            {
                UI.Success("反结账成功");
                await Table.RefreshAsync();
            }
            else
            {
                UI.Error(result.Message);
            }
        });
    }
}
