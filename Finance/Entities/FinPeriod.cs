using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Known;

namespace Finance.Entities
{
    /// <summary>
    /// 会计期间表。
    /// </summary>
    [DisplayName("会计期间")]
    public class FinPeriod : EntityBase
    {
        /// <summary>
        /// 年份。
        /// </summary>
        [Required, DisplayName("年份"), Column(Width = 80, IsQuery = true)]
        public int Year { get; set; }

        /// <summary>
        /// 月份。
        /// </summary>
        [Required, DisplayName("月份"), Column(Width = 60, IsQuery = true)]
        public int Month { get; set; }

        /// <summary>
        /// 开始日期。
        /// </summary>
        [DisplayName("开始日期"), Column(Width = 100)]
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// 结束日期。
        /// </summary>
        [DisplayName("结束日期"), Column(Width = 100)]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// 是否启用。
        /// </summary>
        [DisplayName("是否启用"), Column(Width = 80)]
        public bool IsOpen { get; set; }

        /// <summary>
        /// 是否已结账。
        /// </summary>
        [DisplayName("是否结账"), Column(Width = 80)]
        public bool IsClosed { get; set; }

        /// <summary>
        /// 是否调整期。
        /// </summary>
        [DisplayName("是否调整期"), Column(Width = 90)]
        public bool IsAdjust { get; set; }
    }
}
