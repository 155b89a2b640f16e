namespace OA.Models;

/// <summary>
/// 流程处理步骤模型
/// </summary>
public class FlowProcessStep
{
    /// <summary>
    /// 步骤名称或节点任务名称
    /// </summary>
    public string? StepName { get; set; }

    /// <summary>
    /// 处理人姓名
    /// </summary>
    public string? ApproverName { get; set; }

    /// <summary>
    /// 处理时间
    /// </summary>
    public DateTime? ExecuteTime { get; set; }

    /// <summary>
    /// 处理结果说明或审批意见
    /// </summary>
    public string? Result { get; set; }

    /// <summary>
    /// 节点状态
    /// </summary>
    public string? Status { get; set; }
}
