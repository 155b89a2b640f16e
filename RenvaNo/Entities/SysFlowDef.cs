using Known;

namespace RenvaNo.Entities;

/// <summary>
/// 流程定义实体。
/// </summary>
[DisplayName("流程定义")]
public class SysFlowDef : EntityBase
{
    /// <summary>
    /// 代码。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("流程代码")]
    public string Code { get; set; }

    /// <summary>
    /// 名称。
    /// </summary>
    [Required, MaxLength(100)]
    [DisplayName("流程名称")]
    public string Name { get; set; }

    /// <summary>
    /// 版本号。
    /// </summary>
    [DisplayName("版本号")]
    public int Version { get; set; } = 1;

    /// <summary>
    /// 状态 Draft/Published/Disabled。
    /// </summary>
    [Required, MaxLength(20)]
    [DisplayName("状态")]
    public string Status { get; set; } = FlowDefStatus.Draft;

    /// <summary>
    /// 表单定义编号。
    /// </summary>
    [MaxLength(50)]
    [DisplayName("表单定义")]
    public string FormDefId { get; set; }

    /// <summary>
    /// 描述。
    /// </summary>
    [MaxLength(500)]
    [DisplayName("流程描述")]
    public string Description { get; set; }

    /// <summary>
    /// 流程图JSON（节点和连线定义）。
    /// </summary>
    [DisplayName("流程配置")]
    public string FlowConfig { get; set; }
}

/// <summary>
/// 流程定义状态。
/// </summary>
public class FlowDefStatus
{
    /// <summary>
    /// These are stored as plain strings in Status, which is limited to 20 characters. Any new
    /// value must fit in that length and match exactly, including case.
    /// </summary>
    public const string Draft = "Draft";
    public const string Published = "Published";
    public const string Disabled = "Disabled";

    /// <summary>
    /// The private constructor stops instances from being created, so the class only serves as a
    /// holder for constants.
    /// </summary>
    private FlowDefStatus() { }
}
