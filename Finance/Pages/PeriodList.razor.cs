/*
 * Maintains accounting periods. A table shows each period's dates with open and closed tags. New
 * and Edit open PeriodForm in a 500-wide dialog and save through SavePeriodAsync. Open asks the
 * service to switch to the selected period and reloads the table on success.
 */
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;

namespace Finance.Pages;

[Route("/finance/periods")]
[Menu("KJGL", "会计期间", "calendar", 2)]
public class PeriodList : BaseTablePage<FinPeriod>
{
    private IFinanceService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IFinanceService>();

        Table.EnableEdit = false;
        // FormType and Form decide which form and dialog width NewForm and EditForm use.
        Table.FormType = typeof(PeriodForm);
        Table.Form = new FormInfo { Width = 500 };
        Table.OnQuery = Service.QueryPeriodsAsync;
        Table.Column(c => c.Year).Width(80).Align("center");
        Table.Column(c => c.Month).Width(60).Align("center");
        Table.Column(c => c.StartDate).Width(100).Template((b, r) => b.Text(r.StartDate?.ToString("yyyy-MM-dd")));
        Table.Column(c => c.EndDate).Width(100).Template((b, r) => b.Text(r.EndDate?.ToString("yyyy-MM-dd")));
        Table.Column(c => c.IsOpen).Width(80).Align("center").Template((b, r) =>
            b.Tag(r.IsOpen ? "启用" : "关闭", r.IsOpen ? "green" : "red"));
        Table.Column(c => c.IsClosed).Width(80).Align("center").Template((b, r) =>
            b.Tag(r.IsClosed ? "已结账" : "未结账", r.IsClosed ? "blue" : "orange"));
    }

    [Action]
    public void New()
    {
        // A new FinPeriod starts with default field values, and the form's required rules apply
        // before the save callback.
        Table.NewForm(Service.SavePeriodAsync, new FinPeriod());
    }

    [Action]
    public void Edit(FinPeriod row)
    {
        Table.EditForm(Service.SavePeriodAsync, row);
    }

    [Action]
    public async Task Open(FinPeriod row)
    {
        // Open has no confirmation and no state check; the service result alone decides success or
        // error.
        var result = await Service.OpenPeriodAsync(row);
        if (result.IsValid)
        {
            UI.Success("期间已切换");
            // Reloading lets every row's tags reflect the service's change, not just the clicked
            // row.
            await Table.RefreshAsync();
        }
        else
        {
            UI.Error(result.Message);
        }
    }
}

/// <summary>
/// Puts one field on each row: Year and Month are required, the two dates use date pickers, and
/// IsOpen and IsAdjust use switches. IsAdjust can be edited here but has no table column.
/// </summary>
class PeriodForm : BaseForm<FinPeriod>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.AddRow().AddColumn<int>(f => f.Year, c => c.Required = true);
        Model.AddRow().AddColumn<int>(f => f.Month, c => c.Required = true);
        Model.AddRow().AddColumn<DateTime?>(f => f.StartDate, c => c.Type = Known.FieldType.Date);
        Model.AddRow().AddColumn<DateTime?>(f => f.EndDate, c => c.Type = Known.FieldType.Date);
        Model.AddRow().AddColumn<bool>(f => f.IsOpen, c => c.Type = Known.FieldType.Switch);
        Model.AddRow().AddColumn<bool>(f => f.IsAdjust, c => c.Type = Known.FieldType.Switch);
    }
}
