/*
 * Imports journal vouchers from an uploaded Excel sheet. On init the component loads voucher types
 * and an account lookup from IFinanceService. An uploaded file is parsed row by row into
 * VoucherImportItem entries, and each entry is checked for a summary, a known account and a single
 * positive side. GroupRows then splits the valid rows into consecutive runs whose debit and credit
 * totals balance, one run per voucher. The rendered preview shows each row's batch number and
 * errors, and the confirm button appears only when no errors remain; confirming sends the grouped
 * rows, the chosen date and the voucher type to the service.
 */
using System.Linq.Expressions;
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Known.Cells;
using Known.Components;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Finance.Pages;
public class VoucherImport : BaseComponent
{
    /// <summary>
    /// Bound to the date picker and sent with every import; it starts at the current local time.
    /// </summary>
    private DateTime importDate = DateTime.Now;
    private List<CodeInfo> voucherTypes = [];
    private List<VoucherImportItem> importRows = [];
    /// <summary>
    /// Maps both "code name" and the bare account name to the account id, so a sheet cell may use
    /// either form. When two accounts share a name, the later one in the service's list wins the
    /// bare-name key.
    /// </summary>
    private Dictionary<string, string> accountMap = [];
    private IFinanceService Service;
    /// <summary>
    /// Selected voucher type id; init sets it to the first loaded type or to the fallback code.
    /// </summary>
    private string voucherTypeId;
    /// <summary>
    /// Number of balanced batches GroupRows formed, which is also the last batch number handed out.
    /// </summary>
    private int groupCount;
    /// <summary>
    /// Counts rows failing their own checks plus valid rows left outside any batch; any nonzero
    /// value hides the confirm button.
    /// </summary>
    private int errorCount;

    /// <summary>
    /// Raised both after a finished import and on cancel, so the host gets one signal for either
    /// way of leaving.
    /// </summary>
    [Parameter] public EventCallback OnImported { get; set; }

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();
        Service = await CreateServiceAsync<IFinanceService>();

        var types = await Service.GetVoucherTypesAsync();
        // With no voucher types from the service, a single hard-coded type is offered so the
        // selector and the import still have a value.
        if (types?.Count > 0)
        {
            voucherTypes = [.. types.Select(t => new CodeInfo(t.Id, t.Name))];
            voucherTypeId = types[0].Id;
        }
        else
        {
            voucherTypes = [new CodeInfo("JZ", "记账凭证")];
            voucherTypeId = "JZ";
        }

        var accounts = await Service.GetAccountsAsync();
        // Each account is stored under two keys so either form finds it; keys use the default
        // case-sensitive string comparison.
        foreach (var acc in accounts)
        {
            accountMap[acc.Code + " " + acc.Name] = acc.Id;
            accountMap[acc.Name] = acc.Id;
        }
    }

    private Task OnFileChanged(List<FileDataInfo> files)
    {
        // Only the first file is parsed; with no files nothing changes.
        if (files == null || files.Count == 0) return Task.CompletedTask;
        var file = files[0];
        ParseExcel(file.Bytes);
        return Task.CompletedTask;
    }

    private void ParseExcel(byte[] bytes)
    {
        // State from a previous upload is dropped first, so an empty or unreadable file does not
        // leave stale rows or counts behind.
        importRows.Clear();
        groupCount = 0;
        errorCount = 0;

        if (bytes == null || bytes.Length == 0)
        {
            UI.Error("文件内容为空");
            StateChanged();
            return;
        }

        try
        {
            using var ms = new MemoryStream(bytes);
            using var excel = ExcelFactory.Create(ms);
            var sheetData = excel.SheetToDictionaries(0, 1);

            if (sheetData == null || sheetData.Count == 0)
            {
                UI.Error("Excel 文件中没有数据");
                return;
            }

            foreach (var row in sheetData)
            {
                // Cells are read by position from the row's values, not by header name, so the
                // sheet must keep the template order of summary, account, debit, credit; short
                // rows fall back to empty text.
                var values = row.Values.ToList();
                var item = new VoucherImportItem
                {
                    Summary = values.Count >= 1 ? values[0]?.Trim() : "",
                    AccountName = values.Count >= 2 ? values[1]?.Trim() : ""
                };

                // An amount cell that is missing or not a decimal leaves the amount unset and adds
                // no error of its own; the debit/credit check below catches the row if both sides
                // end up zero.
                if (values.Count >= 3 && decimal.TryParse(values[2]?.Trim(), out decimal d))
                    item.DebitAmount = d;
                if (values.Count >= 4 && decimal.TryParse(values[3]?.Trim(), out decimal c))
                    item.CreditAmount = c;

                var errors = new List<string>();
                if (string.IsNullOrWhiteSpace(item.Summary))
                    errors.Add("摘要为空");
                if (string.IsNullOrWhiteSpace(item.AccountName))
                {
                    errors.Add("科目为空");
                }
                else if (accountMap.TryGetValue(item.AccountName, out var accId))
                {
                    item.AccountId = accId;
                }
                else
                {
                    errors.Add($"科目[{item.AccountName}]不存在");
                }

                // A row must carry one positive side: debit 100 with credit 0 passes, 100 with 50
                // fails, 0 with 0 fails. Only these two cases are tested, so the sign of a lone
                // nonzero amount is not checked.
                if (item.DebitAmount > 0 && item.CreditAmount > 0)
                    errors.Add("借贷不能同时有值");
                else if (item.DebitAmount == 0 && item.CreditAmount == 0)
                    errors.Add("借贷金额不能同时为空");

                // The joined text fills the table's check column; an empty string means the row
                // passed every check.
                item.Error = string.Join("; ", errors);
                // Each invalid row counts once, so it blocks the import as an unmatched row does.
                if (errors.Count > 0)
                    errorCount++;
                importRows.Add(item);
            }

            // Grouping runs only after every row is checked, because it skips rows the item
            // reports as invalid.
            GroupRows();
            StateChanged();
        }
        catch (Exception ex)
        {
            // Any exception while reading the workbook is reported as a message instead of
            // propagating out of the upload handler.
            UI.Error("解析失败：" + ex.Message);
        }
    }

    /// <summary>
    /// Builds consecutive batches. From the first valid ungrouped row it adds up debits and credits
    /// of valid rows until the totals are equal and positive, then gives every valid ungrouped row
    /// in that span the next batch number and restarts after it. Example: debit 100, credit 60,
    /// credit 40 gives running totals 100/0, 100/60, 100/100, so those three rows become batch 1.
    /// </summary>
    private void GroupRows()
    {
        groupCount = 0;
        var i = 0;
        while (i < importRows.Count)
        {
            var current = importRows[i];
            if (!current.IsValid || current.GroupId > 0)
            {
                i++;
                continue;
            }

            var j = i;
            var debitSum = 0m;
            var creditSum = 0m;
            while (j < importRows.Count)
            {
                var r = importRows[j];
                // Invalid rows inside a span are stepped over without counting and receive no
                // batch number.
                if (!r.IsValid)
                {
                    j++;
                    continue;
                }
                // A row already in a batch ends the search; a balanced positive total would have
                // closed the batch earlier, so the check below then flags the rest.
                if (r.GroupId > 0)
                    break;

                debitSum += r.DebitAmount;
                creditSum += r.CreditAmount;

                if (debitSum == creditSum && debitSum > 0)
                {
                    groupCount++;
                    for (var k = i; k <= j; k++)
                    {
                        if (importRows[k].IsValid && importRows[k].GroupId == 0)
                            importRows[k].GroupId = groupCount;
                    }
                    i = j + 1;
                    break;
                }
                j++;
            }

            // Reaching the end without balance, or stopping early, marks every remaining valid
            // ungrouped row as unmatched, counts each as an error and ends grouping. Example:
            // after batch 1, rows with debit 50 and credit 30 end at 50/30, so both are flagged
            // and errorCount grows by two.
            if (j >= importRows.Count || debitSum != creditSum || debitSum == 0)
            {
                for (var k = i; k < importRows.Count; k++)
                {
                    if (importRows[k].IsValid && importRows[k].GroupId == 0)
                    {
                        importRows[k].Error = "未匹配到借贷平衡的分组";
                        errorCount++;
                    }
                }
                break;
            }
        }
    }

    private async Task OnDownloadTemplate()
    {
        using var excel = ExcelFactory.Create();
        var sheet = excel.CreateSheet("模板");
        // The header order written here is the order ParseExcel reads by position, so the two must
        // change together.
        sheet.SetRowValues(1, 0, "摘要", "科目名称", "借方金额", "贷方金额");
        using var ms = excel.SaveToStream();
        // Rewinds the saved stream so the download starts from its first byte.
        ms.Position = 0;
        await JS.DownloadFileAsync("凭证导入模板.xlsx", ms);
    }

    private async Task OnImport()
    {
        // Only rows that passed their checks and received a batch number are sent.
        var validRows = importRows.Where(r => r.IsValid && r.GroupId > 0).ToList();
        if (validRows.Count == 0)
        {
            UI.Warning("没有有效数据可导入");
            return;
        }

        var result = await Service.ImportVouchersAsync(validRows, importDate, voucherTypeId);
        // The service result goes to UI.Result together with a callback raising OnImported,
        // letting the host react once the outcome is shown.
        UI.Result(result, async () => await OnImported.InvokeAsync());
    }

    private async Task OnClose() => await OnImported.InvokeAsync();

    /// <summary>
    /// Markup is built by hand with fixed sequence numbers; each must stay unique and stable within
    /// its builder for Blazor's diffing, so new elements need fresh numbers rather than a
    /// renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "padding: 8px");

        builder.OpenComponent<AntRow>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<DataItem>(4);
            row.AddComponentParameter(5, "Span", 12);
            row.AddComponentParameter(6, "Label", "凭证日期");
            row.AddComponentParameter(7, "Required", true);
            row.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<AntDatePicker>(9);
                item.AddComponentParameter(10, "Value", (DateTime?)importDate);
                item.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v =>
                {
                    // A cleared picker sends null, which is ignored, so importDate always holds a
                    // date.
                    if (v.HasValue)
                        importDate = v.Value;
                }));
                item.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<DataItem>(12);
            row.AddComponentParameter(13, "Span", 12);
            row.AddComponentParameter(14, "Label", "凭证类型");
            row.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<AntSelectCode>(16);
                item.AddComponentParameter(17, "DataSource", (IEnumerable<CodeInfo>)voucherTypes);
                item.AddComponentParameter(18, "Value", voucherTypeId);
                item.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, v => voucherTypeId = v));
                // ValueExpression names the bound field for the select, as components with two-way
                // binding expect alongside Value and ValueChanged.
                item.AddComponentParameter(20, "ValueExpression", (Expression<Func<string>>)(() => voucherTypeId));
                item.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<AntRow>(21);
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<DataItem>(23);
            row.AddComponentParameter(24, "Span", 24);
            row.AddComponentParameter(25, "Label", "导入文件");
            row.AddComponentParameter(26, "Required", true);
            row.AddComponentParameter(27, "NoForm", true);
            row.AddAttribute(28, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<KUpload>(29);
                // The upload hands file bytes to OnFileChanged; MaxCount 1 matches parsing only
                // the first file.
                item.AddComponentParameter(30, "OnFilesChanged", (Func<List<FileDataInfo>, Task>)OnFileChanged);
                item.AddComponentParameter(31, "Accept", ".xlsx,.xls");
                item.AddComponentParameter(32, "MaxCount", 1);
                item.AddComponentParameter(33, "IsButton", true);
                item.AddComponentParameter(34, "HintText", "上传Excel文件（.xlsx / .xls）");
                item.CloseComponent();

                item.OpenComponent<KButton>(35);
                item.AddComponentParameter(36, "Name", "下载模板");
                item.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDownloadTemplate));
                item.AddComponentParameter(38, "Style", "margin-left: 8px");
                item.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // The summary and preview appear only once a file produced rows; groupCount here is the
        // number of vouchers the import would create.
        if (importRows.Count > 0)
        {
            builder.OpenComponent<AntDesign.Divider>(39);
            builder.CloseComponent();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "style", "margin-bottom: 8px");
            builder.AddMarkupContent(42, "\n        解析到 ");
            builder.OpenElement(43, "strong");
            builder.AddContent(44, importRows.Count);
            builder.CloseElement();
            builder.AddMarkupContent(45, " 行，预计生成 ");
            builder.OpenElement(46, "strong");
            builder.AddContent(47, groupCount);
            builder.CloseElement();
            builder.AddMarkupContent(48, " 张凭证\n");
            if (errorCount > 0)
            {
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "style", "color: red; margin-left: 8px");
                builder.AddContent(51, errorCount);
                builder.AddMarkupContent(52, " 条错误");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenComponent<AntTable<VoucherImportItem>>(53);
            builder.AddComponentParameter(54, "DataSource", (IEnumerable<VoucherImportItem>)importRows);
            builder.AddComponentParameter(55, "HidePagination", true);
            builder.AddComponentParameter(56, "Size", AntDesign.TableSize.Small);
            builder.AddComponentParameter(57, "ScrollY", "300px");
            // The row context is unused; each column binds to an item property through its
            // DataIndex name.
            builder.AddAttribute(58, "ChildContent", (RenderFragment<VoucherImportItem>)(context => columns =>
            {
                AddColumn<int>(columns, 59, "批次", "GroupId", "50");
                AddColumn<string>(columns, 60, "摘要", "Summary", "150");
                AddColumn<string>(columns, 61, "科目名称", "AccountName", "150");
                AddColumn<decimal>(columns, 62, "借方金额", "DebitAmount", "100");
                AddColumn<decimal>(columns, 63, "贷方金额", "CreditAmount", "100");
                AddColumn<string>(columns, 64, "校验结果", "Error", "120");
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<AntDesign.Divider>(65);
        builder.CloseComponent();

        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "style", "text-align: right");
        // Confirming is offered only with rows present and no errors at all, so one bad or
        // unmatched row blocks the whole import.
        if (importRows.Count > 0 && errorCount == 0)
        {
            builder.OpenComponent<KButton>(68);
            builder.AddComponentParameter(69, "Name", "确认导入");
            builder.AddComponentParameter(70, "Type", AntDesign.ButtonType.Primary);
            builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnImport));
            builder.CloseComponent();
        }
        builder.OpenComponent<KButton>(72);
        builder.AddComponentParameter(73, "Name", "取消");
        builder.AddComponentParameter(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        builder.AddComponentParameter(75, "Style", "margin-left: 8px");
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Each column sits in its own region, so its inner sequence numbers 0 to 3 are scoped apart
    /// from the caller's numbers and from the other columns.
    /// </summary>
    private static void AddColumn<TData>(RenderTreeBuilder builder, int sequence, string title, string dataIndex, string width)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.Column<TData>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "DataIndex", dataIndex);
        builder.AddComponentParameter(3, "Width", width);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
