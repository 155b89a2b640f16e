/*
 * Shows the chart of accounts in a table and opens AccountForm to create or edit an account, with
 * all loading, saving and deleting routed through IFinanceService. The page and the form each get
 * their own service instance during initialisation, and every table callback is wired only after
 * that instance exists. Category ids 1 to 5 appear in three places: the list label switch, the
 * form's select codes and the direction switch. They must stay in step.
 */
using AntDesign;
using Finance.Entities;
using Finance.Services;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Known;
using Known.Blazor;
using Known.Extensions;
using Known.Helpers;

namespace Finance.Pages;

/// <summary>
/// 会计科目列表页面。
/// </summary>
[Route("/finance/accounts")]
[Menu("KJGL", "会计科目", "profile", 1)]
public class AccountList : BaseTablePage<FinAccount>
{
    /// <summary>
    /// Assigned in OnInitPageAsync and null until then, so nothing may call the service before page
    /// initialisation finishes.
    /// </summary>
    private IFinanceService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        // The service must exist before OnQuery is bound below, because Service.QueryAccountsAsync
        // becomes a delegate bound to the current instance and would throw on null.
        Service = await CreateServiceAsync<IFinanceService>();

        this.Table.EnableEdit = false;
        this.Table.FormType = typeof(AccountForm);
        this.Table.Form = new FormInfo { Width = 600 };
        this.Table.OnQuery = Service.QueryAccountsAsync;
        this.Table.Column(c => c.Code).Width(120).Fixed("left").DefaultAscend();
        this.Table.Column(c => c.Name).Width(160);
        this.Table.AddColumn(c => c.ParentName, false).Width(160);
        this.Table.Column(c => c.CategoryId).Width(80).Template((b, r) => b.Tag(GetCategoryName(r.CategoryId)));
        this.Table.Column(c => c.Level).Width(60).Align("center");
        this.Table.Column(c => c.IsLeaf).Width(70).Align("center").Template((builder, row) => builder.Tag(row.IsLeaf ? "是" : "否", row.IsLeaf ? "green" : "red"));
        // Only the exact string "Debit" shows as 借方; any other value, including null or different
        // casing, shows as 贷方.
        this.Table.Column(c => c.Direction).Width(80).Align("center").Template((builder, row) => builder.Tag(row.Direction == "Debit" ? "借方" : "贷方"));
        this.Table.Column(c => c.IsCash).Width(80).Align("center").Template((builder, row) => builder.Tag(row.IsCash ? "是" : "否", row.IsCash ? "green" : ""));
        this.Table.Column(c => c.IsBank).Width(80).Align("center").Template((builder, row) => builder.Tag(row.IsBank ? "是" : "否", row.IsBank ? "green" : ""));
        this.Table.Column(c => c.SortOrder).Width(60).Align("center");
        this.Table.AddColumn(c => c.Note, false).Width(200);
    }
    [Action]
    public void New() => this.Table.NewForm(Service.SaveAccountAsync, new FinAccount());
    [Action]
    public void Edit(FinAccount row) => this.Table.EditForm(Service.SaveAccountAsync, row);
    [Action]
    public void Delete(FinAccount row) => this.Table.Delete(Service.DeleteAccountsAsync, row);

    /// <summary>
    /// Maps a category id to its label for the list tag. An unknown id is shown as it is, and a
    /// null id falls to the discard arm and comes back as null.
    /// </summary>
    private static string GetCategoryName(string id) => id switch
    {
        "1" => "资产类",
        "2" => "负债类",
        "3" => "权益类",
        "4" => "成本类",
        "5" => "损益类",
        _ => id,
    };
}

class AccountForm : BaseForm<FinAccount>
{
    /// <summary>
    /// Separate from the page's service. It is set in OnInitFormAsync before the parent-account
    /// list is loaded.
    /// </summary>
    private IFinanceService Service = null!;
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Service = await CreateServiceAsync<IFinanceService>();

        Model.AddRow()
            .AddColumn(f => f.Code, c => c.Required = true);
        Model.AddRow()
            .AddColumn(f => f.Name, c => c.Required = true);
        Model.AddRow()
            .AddColumn(f => f.CategoryId, c =>
            {
                c.Type = FieldType.Select;
                c.Codes =
                [
                    new CodeInfo("1", "资产类"),
                    new CodeInfo("2", "负债类"),
                    new CodeInfo("3", "权益类"),
                    new CodeInfo("4", "成本类"),
                    new CodeInfo("5", "损益类"),
                ];
            });

        // Loads the accounts once when the form opens, so accounts added later do not appear until
        // the form is reopened. Each option stores the account Id but shows code and name; for
        // example, code 1001 with name Cash becomes "1001 - Cash".
        var accounts = await Service.GetAccountsAsync();
        Model.AddRow()
            .AddColumn(f => f.ParentId, c =>
            {
                c.Type = FieldType.Select;
                c.Codes = accounts.Select(a => new CodeInfo(a.Id, $"{a.Code} - {a.Name}")).ToList();
            });
        Model.AddRow()
            .AddColumn(f => f.Direction, c =>
            {
                c.Type = FieldType.Select;
                c.Codes =
                [
                    new CodeInfo("Debit", "借方"),
                    new CodeInfo("Credit", "贷方"),
                ];
            });
        Model.AddRow()
            .AddColumn(f => f.SortOrder);
        Model.AddRow()
            .AddColumn(f => f.IsCash, c => c.Type = FieldType.Switch);
        Model.AddRow()
            .AddColumn(f => f.IsBank, c => c.Type = FieldType.Switch);
        Model.AddRow()
            .AddColumn(f => f.Note, c => { c.Type = FieldType.TextArea; c.Rows = 2; });

        // Runs after a field changes, and only a category change touches the direction. An id
        // outside 1 to 5 keeps the current direction. For example, choosing 2 sets Direction to
        // "Credit", and a later manual change of Direction stays until the category changes again.
        Model.OnFieldChanged = fieldId =>
        {
            if (fieldId == nameof(FinAccount.CategoryId))
            {
                // 自动设置借贷方向
                Model.Data.Direction = Model.Data.CategoryId switch
                {
                    "1" => "Debit",   // 资产 → 借方
                    "2" => "Credit",  // 负债 → 贷方
                    "3" => "Credit",  // 权益 → 贷方
                    "4" => "Debit",   // 成本 → 借方
                    "5" => "Credit",  // 损益 → 贷方
                    _ => Model.Data.Direction,
                };
            }
        };
    }
}
