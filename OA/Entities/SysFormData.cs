using Known;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace OA.Entities;

/// <summary>
/// 表单实例
/// </summary>
[DisplayName("表单实例")]
public class SysFormData : EntityBase
{
    /// <summary>
    /// 表单实例
    /// </summary>
    public SysFormData() { }

    /// <summary>
    /// 关联的表单定义ID
    /// </summary>
    [DisplayName("表单定义"), Required, MaxLength(50)]
    public string? FormDefId { get; set; }

    /// <summary>
    /// 表单编号
    /// </summary>
    [DisplayName("表单编号"), Required, MaxLength(50)]
    public string? FormNo { get; set; }

    /// <summary>
    /// 关联的流程ID（如果启动了流程）
    /// </summary>
    [DisplayName("关联流程"), MaxLength(50)]
    public string? FlowId { get; set; }

    /// <summary>
    /// 表单数据
    /// </summary>
    [DisplayName("表单数据")]
    public string? Data { get; set; }

    /// <summary>
    /// 申请人ID
    /// </summary>
    [DisplayName("申请人ID"), MaxLength(50)]
    public string? ApplyById { get; set; }

    /// <summary>
    /// 申请人姓名
    /// </summary>
    [DisplayName("申请人"), MaxLength(50)]
    public string? ApplyByName { get; set; }

    /// <summary>
    /// 申请人部门
    /// </summary>
    [DisplayName("所属部门"), MaxLength(100)]
    public string? ApplyDept { get; set; }

    /// <summary>
    /// 申请时间
    /// </summary>
    [DisplayName("申请时间")]
    public DateTime? ApplyTime { get; set; }

    /// <summary>
    /// 状态：Draft-草稿，Approving-审批中，Passed-已通过，Rejected-已拒绝，Revoked-已撤销，Terminated-已终止
    /// </summary>
    [DisplayName("表单状态"), Required, MaxLength(20)]
    public string Status { get; set; } = FormDataStatus.Draft;

    /// <summary>
    /// 标题
    /// </summary>
    [DisplayName("标题"), MaxLength(200)]
    public string? Title { get; set; }
}

/// <summary>
/// 表单实例状态常量
/// </summary>
public class FormDataStatus
{
    /// <summary>
    /// The private constructor keeps this a holder of constants only.
    /// </summary>
    private FormDataStatus() { }

    /// <summary>草稿</summary>
    public const string Draft = "Draft";
    /// <summary>审批中</summary>
    public const string Approving = "Approving";
    /// <summary>已通过</summary>
    public const string Passed = "Passed";
    /// <summary>已拒绝</summary>
    public const string Rejected = "Rejected";
    /// <summary>已撤销</summary>
    public const string Revoked = "Revoked";
    /// <summary>已终止</summary>
    public const string Terminated = "Terminated";
}
