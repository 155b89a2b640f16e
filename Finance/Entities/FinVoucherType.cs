using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Known;

namespace Finance.Entities
{
    /// <summary>
    /// 凭证类型表。
    /// </summary>
    [DisplayName("凭证类型")]
    public class FinVoucherType : EntityBase
    {
        /// <summary>
        /// 类型编码。
        /// </summary>
        [Required, MaxLength(20), DisplayName("类型编码"), Column(Width = 100, IsQuery = true)]
        public string Code { get; set; }

        /// <summary>
        /// 类型名称。
        /// </summary>
        [Required, MaxLength(50), DisplayName("类型名称"), Column(Width = 120)]
        public string Name { get; set; }

        /// <summary>
        /// 排序号。
        /// </summary>
        [DisplayName("排序"), Column(Width = 60)]
        public int SortOrder { get; set; }
    }
}
