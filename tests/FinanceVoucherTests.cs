/*
 * Drives vouchers through their life cycle: saving with lines and attachments, validation, editing
 * and deleting drafts only, approving and withdrawing, and bulk import of grouped lines. The
 * service tests call IFinanceService against a fresh app each time. Balances are read back to show
 * that approval posts amounts and withdrawal takes them back. One test renders the entry and
 * import pages under bUnit to check read-only totals and how many bad Excel rows the import page
 * reports.
 */
using Bunit;
using Finance.Entities;
using Finance.Pages;
using Finance.Services;
using Known.Cells;
using Known.Components;
using Known.Entities;

namespace Tests;

public class FinanceVoucherTests
{
    [Fact]
    public async Task SaveVoucherFile_AsEntryPage_SavesDraftWithLinesInOpenPeriod_AndStoresAttachment()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IFinanceService>();
        var open = await s.GetOpenPeriodAsync();
        var info = new UploadInfo<FinVoucher>(Fin.Voucher(await s.IdsAsync(), ("1001", 100, 0), ("6001", 0, 100)));
        info.Files["Attachments"] = [new FileDataInfo { Name = "发票.pdf", Size = 3, Bytes = [1, 2, 3] }];
        info.Model.AttachmentsCount = 1; // as VoucherForm's OnSaving sets it from Files["Attachments"]

        var result = await s.SaveVoucherFileAsync(info);

        Assert.True(result.IsValid, result.Message);
        var saved = await s.GetVoucherAsync(info.Model.Id);
        // Saving a voucher from the entry page makes a draft in the open period no matter what
        // status the model held. It stores the attachment count that was set on the model.
        Assert.Equal((VoucherStatus.Draft, open.Id, 1), (saved.Status, saved.PeriodId, saved.AttachmentsCount));
        Assert.StartsWith("PZ", saved.VoucherNo);
        // Lines get SortOrder 1, 2 in the order the voucher listed them.
        Assert.Equal([(1, 100m, 0m), (2, 0m, 100m)], saved.Entries.OrderBy(e => e.SortOrder).Select(e => (e.SortOrder, e.DebitAmount, e.CreditAmount)));
        // The upload folder holds exactly one file because the app is new for this test, and its
        // bytes must be the uploaded ones.
        Assert.Equal([1, 2, 3], await File.ReadAllBytesAsync(Assert.Single(Directory.GetFiles(Config.GetUploadPath("VoucherFiles")))));
        // The file record is tied to the voucher through BizId, which is how the attachment is
        // found again.
        Assert.Equal("发票.pdf", Assert.Single(await new Database().QueryListAsync<SysFile>(f => f.BizId == saved.Id)).Name);
    }

    [Fact]
    public async Task Pages_NewVoucherFormTotalsAreReadOnly_ImportCountsInvalidRowsAsErrors()
    {
        using var app = await TestApp.CreateAsync();
        using var ctx = OARequestTests.Ui(app);
        ctx.JSInterop.Setup<AntDesign.JsInterop.Window>(_ => true).SetResult(new()); // the grid row measures the window
        var cut = ctx.Render(b =>
        {
            b.OpenComponent<KDialogHost>(0); b.CloseComponent();
            b.OpenComponent<VoucherEntryPage>(1); b.CloseComponent();
        });
        await cut.InvokeAsync(cut.FindComponent<VoucherEntryPage>().Instance.New);
        cut.WaitForAssertion(() => Assert.Contains("借方合计", cut.Markup));
        // The first two decimal inputs on the form are the debit and credit totals, which the user
        // may not edit.
        Assert.Equal([true, true], cut.FindComponents<AntDecimal>().Take(2).Select(c => c.Instance.ReadOnly)); // the two totals

        using var excel = ExcelFactory.Create();
        var sheet = excel.CreateSheet("模板");
        // Row 1 is the header. Rows 2 to 5 are data, of which the markup must report two as
        // errors.
        sheet.SetRowValues(1, 0, "摘要", "科目名称", "借方金额", "贷方金额");
        sheet.SetRowValues(2, 0, "收现金", "库存现金", 100, "");
        sheet.SetRowValues(3, 0, "收现金", "主营业务收入", "", 100);
        sheet.SetRowValues(4, 0, "", "库存现金", 50, "");
        sheet.SetRowValues(5, 0, "付款", "无此科目", "", 50);
        var import = ctx.Render<VoucherImport>();
        var upload = import.WaitForComponent<KUpload>();
        await import.InvokeAsync(() => upload.Instance.OnFilesChanged([new FileDataInfo { Name = "凭证.xlsx", Bytes = excel.SaveToStream().ToArray() }]));
        import.WaitForAssertion(() => Assert.Contains("2 条错误", import.Markup));
        // While errors remain the page offers no confirm button, so no rows can be imported.
        Assert.DoesNotContain("确认导入", import.Markup);
    }

    [Fact]
    public async Task SaveVoucher_RefusesUnbalancedZeroAndSingleLineVouchers()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IFinanceService>();
        var ids = await s.IdsAsync();

        Assert.Equal("借方合计必须等于贷方合计", (await s.SaveVoucherAsync(Fin.Voucher(ids, ("1001", 100, 0), ("6001", 0, 90)))).Message);
        // All-zero lines balance on their face but are still refused with the balance message.
        Assert.Equal("借方合计必须等于贷方合计", (await s.SaveVoucherAsync(Fin.Voucher(ids, ("1001", 0, 0), ("6001", 0, 0)))).Message);
        // A single line is refused by SaveVoucherFileAsync before any balance check.
        Assert.Equal("凭证至少需要两条分录", (await s.SaveVoucherFileAsync(new(Fin.Voucher(ids, ("1001", 0, 0))))).Message);
        // None of the three refused vouchers was stored.
        Assert.Empty((await s.QueryVouchersAsync(Fin.Criteria())).PageData);
    }

    [Fact]
    public async Task EditAndDelete_AllowedForDraftOnly()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IFinanceService>();
        var ids = await s.IdsAsync();
        var draft = await s.PostAsync(Fin.Voucher(ids, ("1001", 100, 0), ("6001", 0, 100)), approve: false);
        var approved = await s.PostAsync(Fin.Voucher(ids, ("1002", 50, 0), ("6001", 0, 50)));

        var edited = Fin.Voucher(ids, ("1001", 60, 0), ("1002", 40, 0), ("6001", 0, 100));
        (draft.Entries, draft.DebitTotal, draft.CreditTotal) = (edited.Entries, edited.DebitTotal, edited.CreditTotal);
        // The edit replaces the whole line list, so the draft now has three lines instead of two.
        Assert.True((await s.SaveVoucherFileAsync(new(draft))).IsValid);
        Assert.Equal(3, (await s.GetVoucherAsync(draft.Id)).Entries.Count);
        // approved.Status is still Draft in this copy: the stored status decides
        Assert.Equal("只有草稿状态的凭证才能修改", (await s.SaveVoucherFileAsync(new(approved))).Message);
        // The delete message names the voucher that is not a draft.
        Assert.Contains("不是草稿状态，不能删除", (await s.DeleteVouchersAsync([approved])).Message);

        Assert.True((await s.DeleteVouchersAsync([draft])).IsValid);
        // GetVoucherAsync still returns an object for a deleted id, so the test checks that
        // VoucherNo is empty rather than checking for null.
        Assert.Null((await s.GetVoucherAsync(draft.Id)).VoucherNo);
        Assert.Equal(approved.Id, Assert.Single((await s.QueryVouchersAsync(Fin.Criteria())).PageData).Id);
    }

    [Fact]
    public async Task ApproveAndUnApprove_FollowStatus_AndPostOrWithdrawBalances()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IFinanceService>();
        var ids = await s.IdsAsync();
        var open = await s.GetOpenPeriodAsync();
        var voucher = await s.PostAsync(Fin.Voucher(ids, ("1001", 100, 0), ("6001", 0, 100)), approve: false);
        // A draft posts nothing, so there is no balance row for 1001 yet.
        Assert.Null(await s.BalanceAsync(ids["1001"], open.Year, open.Month));
        Assert.Equal("只有已审核凭证才能弃审", (await s.UnApproveVoucherAsync(voucher)).Message);

        Assert.True((await s.ApproveVoucherAsync(voucher)).IsValid);
        var approved = await s.GetVoucherAsync(voucher.Id);
        Assert.Equal((VoucherStatus.Approved, true), (approved.Status, approved.ApprovedTime.HasValue));
        Assert.Equal(100m, (await s.BalanceAsync(ids["1001"], open.Year, open.Month)).ClosingDebit);
        // Approving twice is refused because the stored status is Approved after the first
        // approval.
        Assert.Equal("只有草稿凭证才能审核", (await s.ApproveVoucherAsync(voucher)).Message);

        Assert.True((await s.UnApproveVoucherAsync(voucher)).IsValid);
        Assert.Equal(VoucherStatus.Draft, (await s.GetVoucherAsync(voucher.Id)).Status);
        // Withdrawal leaves the balance row in place with its amounts taken back to zero.
        Assert.Equal(0m, (await s.BalanceAsync(ids["1001"], open.Year, open.Month)).ClosingDebit);
        // A voucher with no stored match is refused with a not-found message, not an exception.
        Assert.Equal("凭证不存在", (await s.ApproveVoucherAsync(new FinVoucher())).Message);
    }

    [Fact]
    public async Task ImportVouchers_CreatesOneDraftPerGroup_SkippingInvalidAndUngroupedRows()
    {
        using var app = await TestApp.CreateAsync();
        var s = app.Get<IFinanceService>();
        var ids = await s.IdsAsync();
        var open = await s.GetOpenPeriodAsync();
        var type = (await s.GetVoucherTypesAsync()).Single(t => t.Code == "SK");
        List<VoucherImportItem> items =
        [
            new() { GroupId = 2, Summary = "付费用", AccountId = ids["6602"], DebitAmount = 30 },
            new() { GroupId = 1, Summary = "收现金", AccountId = ids["1001"], DebitAmount = 100 },
            new() { GroupId = 1, Summary = "收现金", AccountId = ids["6001"], CreditAmount = 100 },
            new() { GroupId = 2, Summary = "付费用", AccountId = ids["1002"], CreditAmount = 30 },
            new() { GroupId = 2, Summary = "坏行", AccountId = ids["1002"], CreditAmount = 9, Error = "科目为空" },
            new() { GroupId = 0, Summary = "未分组", AccountId = ids["1001"], DebitAmount = 5 },
        ];

        // Group 1 is a 100/100 voucher. Group 2 keeps its two valid 30 lines and drops the line
        // whose Error is set, so it still balances. Group 0 is left out.
        Assert.True((await s.ImportVouchersAsync(items, DateTime.Today, type.Id)).IsValid);

        var vouchers = (await s.QueryVouchersAsync(Fin.Criteria())).PageData.OrderByDescending(v => v.DebitTotal).ToList();
        Assert.Equal([100m, 30m], vouchers.Select(v => v.DebitTotal));
        Assert.All(vouchers, v => Assert.Equal((VoucherStatus.Draft, DateTime.Today, "收款凭证", open.Id, v.DebitTotal),
            (v.Status, v.VoucherDate, v.VoucherTypeName, v.PeriodId, v.CreditTotal)));
        // Group 2's lines keep item order, 6602 then 1002, even though the 6602 item came first in
        // the list and was apart from its partner.
        Assert.Equal([(ids["6602"], 30m, 0m), (ids["1002"], 0m, 30m)],
            (await s.GetVoucherAsync(vouchers[1].Id)).Entries.OrderBy(e => e.SortOrder).Select(e => (e.AccountId, e.DebitAmount, e.CreditAmount)));
        // An empty list is refused with a message rather than saving nothing.
        Assert.Equal("没有可导入的数据", (await s.ImportVouchersAsync([], DateTime.Today, type.Id)).Message);

        // Groups 3 to 102, each a balanced 1/1 voucher, produce 100 drafts in one call.
        var many = Enumerable.Range(3, 100).SelectMany(g => new VoucherImportItem[] { new() { GroupId = g, Summary = "收", AccountId = ids["1001"], DebitAmount = 1 }, new() { GroupId = g, Summary = "收", AccountId = ids["6001"], CreditAmount = 1 } });
        Assert.True((await s.ImportVouchersAsync([.. many], DateTime.Today, type.Id)).IsValid);
        // 2 earlier vouchers plus 100 new ones, and each must have a different number.
        Assert.Equal(102, (await s.QueryVouchersAsync(Fin.Criteria())).PageData.Select(v => v.VoucherNo).Distinct().Count());
    }
}
