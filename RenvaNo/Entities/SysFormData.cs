using Known;

namespace RenvaNo.Entities;

/// <summary>
/// 表单实例实体（通用表单数据存储）。
/// </summary>
[DisplayName("表单实例")]
public class SysFormData : EntityBase
{
    /// <summary>
    /// 表单定义编号。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("表单定义")]
    public string FormDefId { get; set; }

    /// <summary>
    /// 表单编号。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("表单编号")]
    public string FormNo { get; set; }

    /// <summary>
    /// 关联流程编号（无流程时为空）。
    /// </summary>
    [MaxLength(50)]
    [DisplayName("关联流程")]
    public string FlowId { get; set; }

    /// <summary>
    /// 表单数据JSON。
    /// </summary>
    [DisplayName("表单数据")]
    public string Data { get; set; }

    /// <summary>
    /// 申请人ID。
    /// </summary>
    [MaxLength(50)]
    [DisplayName("申请人ID")]
    public string ApplyById { get; set; }

    /// <summary>
    /// 申请人。
    /// </summary>
    [MaxLength(50)]
    [DisplayName("申请人")]
    public string ApplyByName { get; set; }

    /// <summary>
    /// 所属部门。
    /// </summary>
    [MaxLength(100)]
    [DisplayName("所属部门")]
    public string ApplyDept { get; set; }

    /// <summary>
    /// 申请时间。
    /// </summary>
    [DisplayName("申请时间")]
    public DateTime? ApplyTime { get; set; }

    /// <summary>
    /// 状态 Draft/Approving/Passed/Rejected/Revoked/Terminated。
    /// </summary>
    [Required, MaxLength(20)]
    [DisplayName("表单状态")]
    public string Status { get; set; } = FormDataStatus.Draft;

    /// <summary>
    /// 冗余字段 - 标题（用于列表展示）。
    /// </summary>
    [MaxLength(200)]
    [DisplayName("标题")]
    public string Title { get; set; }
}

/// <summary>
/// 表单实例状态。
/// </summary>
public class FormDataStatus
{
    /// <summary>
    /// These are the FormData status strings. They do not match LeaveStatus, which uses Pass and
    /// Fail, so records of the two kinds cannot be compared directly.
    /// </summary>
    public const string Draft = "Draft";
    public const string Approving = "Approving";
    public const string Passed = "Passed";
    public const string Rejected = "Rejected";
    public const string Revoked = "Revoked";
    public const string Terminated = "Terminated";

    private FormDataStatus() { }
}
