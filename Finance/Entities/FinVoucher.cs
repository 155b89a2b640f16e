/*
 * Models a bookkeeping voucher: header fields with display and column metadata, a status, the
 * stored debit and credit totals and a list of entry lines. ValidateVoucher applies two rules in a
 * fixed order, first the entry count and then IsBalanced, and returns the first failure as a
 * Result error, or success when both pass. Both checks read only the properties already set on the
 * object, and neither sums the Entries list, so DebitTotal and CreditTotal have to be filled in
 * before validating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Known;

namespace Finance.Entities
{
    /// <summary>
    /// 记账凭证表。
    /// </summary>
    [DisplayName("凭证")]
    public class FinVoucher : EntityBase
    {
        /// <summary>
        /// 凭证号。
        /// </summary>
        [Required, MaxLength(50), DisplayName("凭证号"), Column(Width = 130, IsQuery = true, IsViewLink = true)]
        public string VoucherNo { get; set; }

        /// <summary>
        /// 凭证日期。
        /// </summary>
        [Required, DisplayName("日期"), Column(Width = 100, IsQuery = true)]
        public DateTime VoucherDate { get; set; }

        /// <summary>
        /// 凭证类型ID。
        /// </summary>
        [MaxLength(50), DisplayName("凭证类型")]
        public string VoucherTypeId { get; set; }

        /// <summary>
        /// 凭证类型名称。
        /// </summary>
        [DisplayName("凭证类型"), Column]
        public virtual string VoucherTypeName { get; set; }

        /// <summary>
        /// 会计期间ID。
        /// </summary>
        [MaxLength(50), DisplayName("期间")]
        public string PeriodId { get; set; }

        /// <summary>
        /// 会计期间名称。
        /// </summary>
        [DisplayName("期间"), Column]
        public virtual string PeriodName { get; set; }

        /// <summary>
        /// 附件数。
        /// </summary>
        [DisplayName("附件数"), Column]
        public int AttachmentsCount { get; set; }

        /// <summary>
        /// 借方合计。
        /// </summary>
        [DisplayName("借方合计"), Column(Width = 120)]
        public decimal DebitTotal { get; set; }

        /// <summary>
        /// 贷方合计。
        /// </summary>
        [DisplayName("贷方合计"), Column(Width = 120)]
        public decimal CreditTotal { get; set; }

        /// <summary>
        /// 制单人账号。
        /// </summary>
        [MaxLength(200), DisplayName("制单人"), Column(Width = 80)]
        public string CreateBy { get; set; }

        /// <summary>
        /// 制单时间。
        /// </summary>
        [DisplayName("制单时间"), Column(Width = 130)]
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 状态。
        /// </summary>
        [DisplayName("状态"), Column(Width = 80)]
        public VoucherStatus Status { get; set; }

        /// <summary>
        /// 审核人账号。
        /// </summary>
        [MaxLength(50), DisplayName("审核人"), Column(Width = 80)]
        public string ApprovedBy { get; set; }

        /// <summary>
        /// 审核时间。
        /// </summary>
        [DisplayName("审核时间"), Column(Width = 130)]
        public DateTime? ApprovedTime { get; set; }

        /// <summary>
        /// 备注。
        /// </summary>
        [MaxLength(200), DisplayName("备注")]
        public string Note { get; set; }

        /// <summary>
        /// 凭证分录列表。
        /// </summary>
        [DisplayName("分录")]
        public List<FinVoucherEntry> Entries { get; set; } = [];

        /// <summary>
        /// 判断借贷是否平衡且合计大于零。
        /// </summary>
        public bool IsBalanced()
        {
            // Equal totals are not enough: both must also be above zero. Debit 500 and Credit 500
            // gives true; 0 and 0 gives false; -20 and -20 gives false because of the sign test;
            // 500 and 499.99 gives false.
            return DebitTotal == CreditTotal && DebitTotal > 0;
        }

        /// <summary>
        /// 验证凭证是否满足保存条件。
        /// </summary>
        /// <returns>验证结果。</returns>
        public Result ValidateVoucher()
        {
            // A null list and a list with zero or one entry all fail here. Entries starts as an
            // empty list, so a freshly created voucher stops at this check and never reaches the
            // balance test.
            if (Entries == null || Entries.Count < 2)
                return Result.Error("凭证至少需要两条分录");
            // Reached only with two or more entries, so a one-entry voucher that is also
            // unbalanced reports the entry-count message, not this one.
            if (!IsBalanced())
                return Result.Error("借方合计必须等于贷方合计");
            return Result.Success();
        }
    }
}
