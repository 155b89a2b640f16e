/*
 * Empty subclasses binding the generic form and table to voucher types.
 */
using Finance.Entities;
using Known.Components;

namespace Finance.Pages;

public class VoucherFormContainer : AntForm<FinVoucher> { }
public class VoucherEntryTable : AntTable<FinVoucherEntry> { }
