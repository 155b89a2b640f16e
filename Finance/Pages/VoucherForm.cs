/*
 * Renders and edits an accounting voucher: header fields plus a table of debit and credit entry
 * rows, built by hand with RenderTreeBuilder. Initialization loads account and voucher type
 * options from the finance service. It fills ListItems with the entry rows, computes the totals
 * and installs a save hook. Rendering passes the header and the entry table to a container
 * component as two fragments. Amount edits and row changes recompute the debit and credit totals,
 * and the save hook copies those totals, the rows and the attachment count onto the voucher.
 */
using System.Linq.Expressions;
using AntDesign;
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Finance.Pages;

/// <summary>
/// ListItems, inherited from the base form, holds the entry rows; the table displays them and the
/// save hook writes them back to the voucher.
/// </summary>
public class VoucherForm : BaseForm<FinVoucher, FinVoucherEntry>
{
    /// <summary>
    /// Assigned in OnInitFormAsync and null until then, so anything that calls the service must run
    /// after initialization.
    /// </summary>
    private IFinanceService Service = null!;
    /// <summary>
    /// Account options keyed by account id, each labelled with code and name, used by the account
    /// column of the entry table.
    /// </summary>
    private List<CodeInfo> accounts = [];
    private List<CodeInfo> voucherTypes = [];
    /// <summary>
    /// Cached sums over ListItems, refreshed only by CalculateTotals; they feed the read-only total
    /// fields and are copied onto the voucher when saving.
    /// </summary>
    private decimal debitTotal;
    private decimal creditTotal;

    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Service = await CreateServiceAsync<IFinanceService>();
        // An account with code 1001 and name Cash becomes the option "1001 Cash" with the account
        // id as its value.
        accounts = (await Service.GetAccountSelectsAsync())
            .Select(a => new CodeInfo(a.Id, $"{a.Code} {a.Name}"))
            .ToList();

        // 加载凭证类型
        var types = await Service.GetVoucherTypesAsync();
        // A null or empty result fails this test and falls back to the four fixed type codes
        // below.
        if (types?.Count > 0)
        {
            voucherTypes = types.Select(t => new CodeInfo(t.Id, t.Name)).ToList();
        }
        else
        {
            voucherTypes =
            [
                new CodeInfo("JZ", "记账凭证"),
                new CodeInfo("SK", "收款凭证"),
                new CodeInfo("FK", "付款凭证"),
                new CodeInfo("ZZ", "转账凭证")
            ];
        }

        if (Model.IsNew)
        {
            // A new voucher may arrive with entries already attached; they are seeded into the
            // rows so the table shows them.
            if (Model.Data.Entries?.Count > 0)
                ListItems.AddRange(Model.Data.Entries);

            // 当前日期不在期间内时默认为期间开始日期
            var period = await Service.GetOpenPeriodAsync();
            // The date moves only when the open period excludes today. For a period of March 1 to
            // March 31 and today April 3, the date becomes March 1. A comparison against a null
            // bound is false, and a null StartDate gives the default DateTime.
            if (period.IsOpen && (DateTime.Now < period.StartDate || DateTime.Now > period.EndDate))
                Model.Data.VoucherDate = period.StartDate.GetValueOrDefault();
        }
        else
        {
            // An existing voucher is reloaded so its entries come from the service. The model's
            // entries are replaced only when the reloaded voucher has some.
            var data = await Service.GetVoucherAsync(Model.Data.Id);
            if (data?.Entries?.Count > 0)
            {
                Model.Data.Entries = data.Entries;
                ListItems.AddRange(data.Entries);
            }
        }

        // Totals are computed once before the first render so the total fields start in step with
        // the loaded rows.
        CalculateTotals();
        
        // The hook copies ListItems into a new list, so the voucher keeps a snapshot of the rows.
        // It always returns true.
        Model.OnSaving = data =>
        {
            data.Entries = ListItems.ToList();
            data.DebitTotal = debitTotal;
            data.CreditTotal = creditTotal;
            // The count is 0 when the upload never reported files, because OnFilesChanged is the
            // only code that sets this key.
            data.AttachmentsCount = Model.Files.TryGetValue("Attachments", out var files) ? files.Count : 0;
            return Task.FromResult(true);
        };
    }

    /// <summary>
    /// Totals are refreshed before the base handler runs, so any re-render it triggers already
    /// shows the new sums.
    /// </summary>
    protected override void OnRowChanged()
    {
        CalculateTotals();
        base.OnRowChanged();
    }

    /// <summary>
    /// Sums every row's debit and credit separately, for example debits of 100 and 50 giving 150.
    /// It then asks for a re-render so the read-only total fields update.
    /// </summary>
    public void CalculateTotals()
    {
        debitTotal = ListItems.Sum(e => e.DebitAmount);
        creditTotal = ListItems.Sum(e => e.CreditAmount);
        StateHasChanged();
    }

    /// <summary>
    /// Each call replaces the whole list under the key that the save hook reads to count
    /// attachments.
    /// </summary>
    public Task OnFilesChanged(List<FileDataInfo> files)
    {
        Model.Files["Attachments"] = files;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The container receives the form model, hides its actions in view mode, and is given separate
    /// fragments for the header fields and the entry list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<VoucherFormContainer>(0);
        builder.AddComponentParameter(1, "Form", Model);
        builder.AddComponentParameter(2, "ShowAction", !Model.IsView);
        builder.AddAttribute(3, "ChildContent", (RenderFragment<FinVoucher>)(context => b => BuildFormContent(b, context)));
        builder.AddAttribute(4, "ListContent", (RenderFragment)BuildListContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Three rows are laid out on a 24-column grid: four header items of span 6, a full-width note,
    /// and two totals of span 12.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder builder, FinVoucher context)
    {
        BuildRow(builder, 0, row =>
        {
            // The voucher number is shown read-only; the change callback is wired but the input
            // cannot edit it.
            BuildItem(row, 0, 6, "凭证号", true, b =>
            {
                b.OpenComponent<AntInput>(0);
                b.AddComponentParameter(1, "ReadOnly", true);
                b.AddComponentParameter(2, "Value", context.VoucherNo);
                b.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, v => context.VoucherNo = v));
                b.AddComponentParameter(4, "ValueExpression", (Expression<Func<string>>)(() => context.VoucherNo));
                b.CloseComponent();
            });
            BuildItem(row, 1, 6, "日期", true, b =>
            {
                b.OpenComponent<AntDatePicker>(0);
                b.AddComponentParameter(1, "Value", (DateTime?)context.VoucherDate);
                // Clearing the picker gives null, which is ignored, so the voucher keeps its
                // previous date.
                b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v =>
                {
                    if (v.HasValue)
                        context.VoucherDate = v.Value;
                }));
                b.CloseComponent();
            });
            BuildItem(row, 2, 6, "凭证类型", false, b =>
            {
                b.OpenComponent<AntSelectCode>(0);
                b.AddComponentParameter(1, "DataSource", (IEnumerable<CodeInfo>)voucherTypes);
                b.AddComponentParameter(2, "Value", context.VoucherTypeId);
                b.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, v => context.VoucherTypeId = v));
                b.AddComponentParameter(4, "ValueExpression", (Expression<Func<string>>)(() => context.VoucherTypeId));
                b.CloseComponent();
            });
            BuildItem(row, 3, 6, "附件", false, b =>
            {
                b.OpenComponent<KUpload>(0);
                // The upload is tied to the voucher Id, limited by a max size of 50, and reports
                // its file list through OnFilesChanged.
                b.AddComponentParameter(1, "Value", context.Id);
                b.AddComponentParameter(2, "MaxSize", (int?)50);
                b.AddComponentParameter(3, "OnFilesChanged", new Func<List<FileDataInfo>, Task>(OnFilesChanged));
                b.CloseComponent();
            });
        });
        BuildRow(builder, 1, row =>
        {
            BuildItem(row, 0, 24, "备注", false, b =>
            {
                b.OpenComponent<AntTextArea>(0);
                b.AddComponentParameter(1, "Rows", 2u);
                b.AddComponentParameter(2, "Value", context.Note);
                b.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, v => context.Note = v));
                b.AddComponentParameter(4, "ValueExpression", (Expression<Func<string>>)(() => context.Note));
                b.CloseComponent();
            });
        });
        BuildRow(builder, 2, row =>
        {
            // The totals are read-only. Their change callbacks would only overwrite the cached
            // field, which the next CalculateTotals call replaces anyway.
            BuildItem(row, 0, 12, "借方合计", false, b =>
            {
                b.OpenComponent<AntDecimal>(0);
                b.AddComponentParameter(1, "Value", (decimal?)debitTotal);
                b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v =>
                {
                    if (v.HasValue)
                        debitTotal = v.Value;
                }));
                b.AddComponentParameter(3, "ReadOnly", true);
                b.CloseComponent();
            });
            BuildItem(row, 1, 12, "贷方合计", false, b =>
            {
                b.OpenComponent<AntDecimal>(0);
                b.AddComponentParameter(1, "Value", (decimal?)creditTotal);
                b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v =>
                {
                    if (v.HasValue)
                        creditTotal = v.Value;
                }));
                b.AddComponentParameter(3, "ReadOnly", true);
                b.CloseComponent();
            });
        });
    }

    /// <summary>
    /// Builds a toolbar with a title and, only when editing, an add button handled by the base
    /// OnAdd; the entry table follows it.
    /// </summary>
    private void BuildListContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "kui-toolbar");
        builder.OpenComponent<KTitle>(2);
        builder.AddComponentParameter(3, "Text", "分录明细");
        builder.CloseComponent();
        if (!Model.IsView)
        {
            builder.OpenComponent<KButton>(4);
            builder.AddComponentParameter(5, "Name", "添加分录");
            builder.AddComponentParameter(6, "Icon", "plus");
            builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAdd));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenComponent<VoucherEntryTable>(8);
        // Pagination is off and the body scrolls at 300px, so every row stays in one scrolling
        // table.
        builder.AddComponentParameter(9, "DataSource", (IEnumerable<FinVoucherEntry>)ListItems);
        builder.AddComponentParameter(10, "IsView", Model.IsView);
        builder.AddComponentParameter(11, "HidePagination", true);
        builder.AddComponentParameter(12, "ScrollY", "300px");
        builder.AddAttribute(13, "ChildContent", (RenderFragment<FinVoucherEntry>)(context => b => BuildEntryColumns(b, context)));
        builder.CloseComponent();
    }

    private void BuildEntryColumns(RenderTreeBuilder builder, FinVoucherEntry context)
    {
        builder.OpenComponent<StringColumn>(0);
        builder.AddComponentParameter(1, "Title", "序号");
        builder.AddComponentParameter(2, "Width", "50");
        // The row number comes from the row's current position in ListItems, so it follows any
        // deletion or reordering.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, ListItems.IndexOf(context) + 1)));
        builder.CloseComponent();

        // In view mode the column value is the account name; when editing it is the account id
        // bound to the select.
        BuildColumn(builder, 4, "会计科目", "200", Model.IsView ? context.AccountName : context.AccountId, b =>
        {
            b.OpenComponent<AntSelectCode>(0);
            b.AddComponentParameter(1, "DataSource", (IEnumerable<CodeInfo>)accounts);
            b.AddComponentParameter(2, "Value", context.AccountId);
            b.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, v => context.AccountId = v));
            b.AddComponentParameter(4, "ValueExpression", (Expression<Func<string>>)(() => context.AccountId));
            b.CloseComponent();
        });
        BuildColumn(builder, 5, "摘要", "250", context.Summary, b =>
        {
            b.OpenComponent<AntInput>(0);
            b.AddComponentParameter(1, "Value", context.Summary);
            b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, v => context.Summary = v));
            b.AddComponentParameter(3, "ValueExpression", (Expression<Func<string>>)(() => context.Summary));
            b.CloseComponent();
        });
        BuildColumn(builder, 6, "借方金额", "150", context.DebitAmount, b =>
        {
            b.OpenComponent<AntDecimal>(0);
            b.AddComponentParameter(1, "Value", (decimal?)context.DebitAmount);
            // A cleared field sends null, which is ignored. A number updates the row and
            // recalculates the totals at once, so the total fields change on each edit.
            b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v =>
            {
                if (v.HasValue)
                {
                    context.DebitAmount = v.Value;
                    CalculateTotals();
                }
            }));
            b.CloseComponent();
        });
        BuildColumn(builder, 7, "贷方金额", "150", context.CreditAmount, b =>
        {
            b.OpenComponent<AntDecimal>(0);
            b.AddComponentParameter(1, "Value", (decimal?)context.CreditAmount);
            b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v =>
            {
                if (v.HasValue)
                {
                    context.CreditAmount = v.Value;
                    CalculateTotals();
                }
            }));
            b.CloseComponent();
        });

        // The delete column appears only when editing; each button removes its own row through the
        // base OnDelete.
        if (!Model.IsView)
        {
            builder.OpenComponent<ActionColumn>(8);
            builder.AddComponentParameter(9, "Title", "操作");
            builder.AddComponentParameter(10, "Align", ColumnAlign.Center);
            builder.AddComponentParameter(11, "Width", "100");
            builder.AddComponentParameter(12, "Fixed", (ColumnFixPlacement?)ColumnFixPlacement.Right);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<KButton>(0);
                b.AddComponentParameter(1, "Name", "删除");
                b.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnDelete(context)));
                b.AddComponentParameter(3, "Danger", true);
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The region gives each helper call its own sequence-number space, so the fixed numbers 0 to 4
    /// inside it cannot clash with the caller's numbers.
    /// </summary>
    private static void BuildRow(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntRow>(0);
        builder.AddAttribute(1, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void BuildItem(RenderTreeBuilder builder, int sequence, int span, string label, bool required, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DataItem>(0);
        builder.AddComponentParameter(1, "Span", span);
        builder.AddComponentParameter(2, "Label", label);
        if (required)
            builder.AddComponentParameter(3, "Required", true);
        builder.AddAttribute(4, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps the cell editor in a TableColumn and passes the raw value separately, boxed as an
    /// object.
    /// </summary>
    private static void BuildColumn(RenderTreeBuilder builder, int sequence, string title, string width, object value, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TableColumn>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "Width", width);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddAttribute(4, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
