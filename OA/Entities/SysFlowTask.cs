/*
 * Stores one approval task, linking a flow instance and node to the person who must act on it,
 * with the outcome, comment, deadline and any handover target. Status and result are plain strings
 * whose values are the constants in FlowTaskStatus and TaskResult, so comparisons should use those
 * constants rather than literals.
 */
using Known;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace OA.Entities;

[DisplayName("审批任务")]
public class SysFlowTask : EntityBase
{
    /// <summary>
    /// 审批任务
    /// </summary>
    public SysFlowTask() { }

    [DisplayName("流程实例"), Required, MaxLength(50)]
    public string? FlowId { get; set; }

    [DisplayName("审批节点"), Required, MaxLength(50)]
    public string? NodeId { get; set; }

    [DisplayName("节点名称"), Required, MaxLength(100)]
    public string? NodeName { get; set; }

    [DisplayName("受理人ID"), Required, MaxLength(50)]
    public string? AssigneeId { get; set; }

    [DisplayName("受理人"), Required, MaxLength(50)]
    public string? AssigneeName { get; set; }

    /// <summary>
    /// A new task starts as Pending until its status is changed to another FlowTaskStatus value.
    /// </summary>
    [DisplayName("任务状态"), Required, MaxLength(20)]
    public string Status { get; set; } = FlowTaskStatus.Pending;

    [DisplayName("审批结果"), MaxLength(20)]
    public string? Result { get; set; }

    [DisplayName("审批意见")]
    public string? Comment { get; set; }

    [DisplayName("到期时间")]
    public DateTime? DueDate { get; set; }

    [DisplayName("完成时间")]
    public DateTime? FinishTime { get; set; }

    /// <summary>
    /// When a task is handed over, this holds the receiving assignee's id, paired with
    /// TransferToName below.
    /// </summary>
    [DisplayName("转交人ID"), MaxLength(50)]
    public string? TransferToId { get; set; }

    [DisplayName("转交人"), MaxLength(50)]
    public string? TransferToName { get; set; }

    [DisplayName("流程")]
    public string? FlowName { get; set; }

    [DisplayName("申请事项")]
    public string? BizName { get; set; }

    [DisplayName("申请人")]
    public string? ApplyBy { get; set; }
}

public class FlowTaskStatus
{
    /// <summary>
    /// The private constructor means this class only serves as a holder for constants and cannot be
    /// instantiated.
    /// </summary>
    private FlowTaskStatus() { }

    public const string Pending = "Pending";
    public const string Completed = "Completed";
    public const string Transferred = "Transferred";
    public const string Cancelled = "Cancelled";
}

public class TaskResult
{
    private TaskResult() { }

    public const string Pass = "Pass";
    public const string Fail = "Fail";
    public const string Transfer = "Transfer";
}
