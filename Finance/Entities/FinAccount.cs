using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Known;

namespace Finance.Entities
{
    /// <summary>
    /// 会计科目档。
    /// </summary>
    [DisplayName("会计科目")]
    public class FinAccount : EntityBase
    {
        /// <summary>
        /// 科目编码。
        /// </summary>
        [Required, MaxLength(50), DisplayName("科目编码"), Column(Width = 120, IsQuery = true)]
        public string Code { get; set; }

        /// <summary>
        /// 科目名称。
        /// </summary>
        [Required, MaxLength(100), DisplayName("科目名称"), Column(Width = 150, IsQuery = true)]
        public string Name { get; set; }

        /// <summary>
        /// 科目类别。
        /// </summary>
        [MaxLength(50), DisplayName("类别"), Column(Width = 80)]
        public string CategoryId { get; set; }

        /// <summary>
        /// 上级科目ID。
        /// </summary>
        [DisplayName("上级科目")]
        public string ParentId { get; set; }

        /// <summary>
        /// 上级科目名称。
        /// </summary>
        [DisplayName("上级科目")]
        public string ParentName { get; set; }

        /// <summary>
        /// 科目级次，1为一级科目。
        /// </summary>
        [DisplayName("级次"), Column(Width = 60)]
        public int Level { get; set; } = 1;

        /// <summary>
        /// 是否末级科目。
        /// </summary>
        [DisplayName("是否末级"), Column(Width = 80)]
        public bool IsLeaf { get; set; } = true;

        /// <summary>
        /// 余额方向：Debit借 / Credit贷。
        /// </summary>
        [DisplayName("余额方向"), Column(Width = 80)]
        public string Direction { get; set; } = "Debit";

        /// <summary>
        /// 是否现金科目。
        /// </summary>
        [DisplayName("是否现金科目"), Column(Width = 100)]
        public bool IsCash { get; set; }

        /// <summary>
        /// 是否银行科目。
        /// </summary>
        [DisplayName("是否银行科目"), Column(Width = 100)]
        public bool IsBank { get; set; }

        /// <summary>
        /// 排序号。
        /// </summary>
        [DisplayName("排序"), Column(Width = 60)]
        public int SortOrder { get; set; }

        /// <summary>
        /// 备注说明。
        /// </summary>
        [MaxLength(200), DisplayName("说明")]
        public string Note { get; set; }
    }
}
