using Known;

namespace RenvaNo.Entities;

/// <summary>
/// 审批任务实体。
/// </summary>
[DisplayName("审批任务")]
public class SysFlowTask : EntityBase
{
    /// <summary>
    /// 流程实例编号。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("流程实例")]
    public string FlowId { get; set; }

    /// <summary>
    /// 审批节点编号。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("审批节点")]
    public string NodeId { get; set; }

    /// <summary>
    /// 节点名称。
    /// </summary>
    [Required, MaxLength(100)]
    [DisplayName("节点名称")]
    public string NodeName { get; set; }

    /// <summary>
    /// 任务状态 Pending/Completed/Transferred/Cancelled。
    /// </summary>
    [Required, MaxLength(20)]
    [DisplayName("任务状态")]
    public string Status { get; set; } = FlowTaskStatus.Pending;

    /// <summary>
    /// 受理人ID。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("受理人ID")]
    public string AssigneeId { get; set; }

    /// <summary>
    /// 受理人名称。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("受理人")]
    public string AssigneeName { get; set; }

    /// <summary>
    /// 审批结果 Pass/Fail/Transfer，完成后填写。
    /// </summary>
    [MaxLength(20)]
    [DisplayName("审批结果")]
    public string Result { get; set; }

    /// <summary>
    /// 审批意见。
    /// </summary>
    [DisplayName("审批意见")]
    public string Comment { get; set; }

    /// <summary>
    /// 转交人ID。
    /// </summary>
    [MaxLength(50)]
    [DisplayName("转交人ID")]
    public string TransferToId { get; set; }

    /// <summary>
    /// 转交人。
    /// </summary>
    [MaxLength(50)]
    [DisplayName("转交人")]
    public string TransferToName { get; set; }

    /// <summary>
    /// 到期时间。
    /// </summary>
    [DisplayName("到期时间")]
    public DateTime? DueDate { get; set; }

    /// <summary>
    /// 完成时间。
    /// </summary>
    [DisplayName("完成时间")]
    public DateTime? FinishTime { get; set; }

    /// <summary>
    /// 冗余字段 - 流程名称（用于任务列表展示）。
    /// </summary>
    [DisplayName("流程")]
    public string FlowName { get; set; }

    /// <summary>
    /// 冗余字段 - 业务标题/申请事项（用于任务列表展示）。
    /// </summary>
    [DisplayName("申请事项")]
    public string BizName { get; set; }

    /// <summary>
    /// 冗余字段 - 申请人（用于任务列表展示）。
    /// </summary>
    [DisplayName("申请人")]
    public string ApplyBy { get; set; }
}

/// <summary>
/// 审批任务状态。
/// </summary>
public class FlowTaskStatus
{
    /// <summary>
    /// Pending is the default for new tasks. Status is required and limited to 20 characters, so
    /// values must match these strings exactly.
    /// </summary>
    public const string Pending = "Pending";
    public const string Completed = "Completed";
    public const string Transferred = "Transferred";
    public const string Cancelled = "Cancelled";

    private FlowTaskStatus() { }
}

/// <summary>
/// 审批结果。
/// </summary>
public class TaskResult
{
    /// <summary>
    /// Result stays empty until the task is completed. Pass and Fail are also the strings that
    /// LeaveStatus stores for a passed and a rejected request.
    /// </summary>
    public const string Pass = "Pass";
    public const string Fail = "Fail";
    public const string Transfer = "Transfer";

    private TaskResult() { }
}
