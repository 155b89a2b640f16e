using Known;

namespace RenvaNo.Entities;

/// <summary>
/// 审批节点实体。
/// </summary>
[DisplayName("审批节点")]
public class SysFlowNode : EntityBase
{
    /// <summary>
    /// 流程定义编号。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("流程定义")]
    public string FlowDefId { get; set; }

    /// <summary>
    /// 节点类型 Start/Approval/Condition/End。
    /// </summary>
    [Required, MaxLength(20)]
    [DisplayName("节点类型")]
    public string NodeType { get; set; } = FlowNodeType.Approval;

    /// <summary>
    /// 节点代码。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("节点代码")]
    public string NodeCode { get; set; }

    /// <summary>
    /// 节点名称。
    /// </summary>
    [Required, MaxLength(100)]
    [DisplayName("节点名称")]
    public string NodeName { get; set; }

    /// <summary>
    /// 审批人类型 User/Role/Dept/Starter/Leader。
    /// </summary>
    [MaxLength(20)]
    [DisplayName("审批人类型")]
    public string ApproverType { get; set; }

    /// <summary>
    /// 审批人ID列表（逗号分隔）。
    /// </summary>
    [DisplayName("审批人ID")]
    public string ApproverIds { get; set; }

    /// <summary>
    /// 审批人名称列表（逗号分隔）。
    /// </summary>
    [DisplayName("审批人名称")]
    public string ApproverNames { get; set; }

    /// <summary>
    /// 顺序。
    /// </summary>
    [DisplayName("顺序")]
    public int OrderNo { get; set; }

    /// <summary>
    /// 条件表达式（如 Amount>1000）。
    /// </summary>
    [DisplayName("条件表达式")]
    public string Condition { get; set; }

    /// <summary>
    /// 会签标识。
    /// </summary>
    [DisplayName("会签")]
    public bool IsCountersign { get; set; }

    /// <summary>
    /// 节点配置JSON（超时、回退等扩展配置）。
    /// </summary>
    [DisplayName("节点配置")]
    public string NodeConfig { get; set; }
}

/// <summary>
/// 流程节点类型。
/// </summary>
public class FlowNodeType
{
    /// <summary>
    /// These values are stored in NodeType, which is limited to 20 characters. New nodes default to
    /// Approval.
    /// </summary>
    public const string Start = "Start";
    public const string Approval = "Approval";
    public const string Condition = "Condition";
    public const string End = "End";

    private FlowNodeType() { }
}

/// <summary>
/// 审批人类型。
/// </summary>
public class ApproverType
{
    /// <summary>
    /// ApproverType has MaxLength 20. How ApproverIds is read depends on which of these values is
    /// set.
    /// </summary>
    public const string User = "User";
    public const string Role = "Role";
    public const string Dept = "Dept";
    public const string Starter = "Starter";
    public const string Leader = "Leader";

    private ApproverType() { }
}
