/*
 * Holds one meeting room request as a workflow entity: number, title, room, time span,
 * participants and their count, equipment, content, applicant and department. It also overrides
 * the inherited flow fields, and a new instance starts with its business status set to "Draft".
 * Attributes set the required fields and length limits. ValidCommit runs the base Validate and
 * then checks that the time span is ordered, returning whichever failure comes first.
 */
using Known;
using Known.WorkFlows;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 会议申请实体
/// </summary>
[DisplayName("会议申请")]
public class MeetingRequest : FlowEntity
{
    /// <summary>
    /// 会议编号
    /// </summary>
    [Required]
    [MaxLength(50)]
    [DisplayName("会议编号")]
    public string? MeetingNo { get; set; }

    /// <summary>
    /// 会议主题
    /// </summary>
    [Required]
    [MaxLength(200)]
    [DisplayName("会议主题")]
    public string? MeetingTitle { get; set; }

    /// <summary>
    /// 会议室
    /// </summary>
    [MaxLength(100)]
    [DisplayName("会议室")]
    public string? MeetingRoom { get; set; }

    /// <summary>
    /// 开始时间
    /// </summary>
    [Required]
    [DisplayName("开始时间")]
    public DateTime? StartTime { get; set; }

    /// <summary>
    /// 结束时间
    /// </summary>
    [Required]
    [DisplayName("结束时间")]
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// 参会人员
    /// </summary>
    [MaxLength(500)]
    [DisplayName("参会人员")]
    public string? Participants { get; set; }

    /// <summary>
    /// 参会人数
    /// </summary>
    [DisplayName("参会人数")]
    public int? ParticipantCount { get; set; }

    /// <summary>
    /// 所需设备
    /// </summary>
    [MaxLength(200)]
    [DisplayName("所需设备")]
    public string? Equipment { get; set; }

    /// <summary>
    /// 会议内容
    /// </summary>
    [MaxLength(1000)]
    [DisplayName("会议内容")]
    public string? Description { get; set; }

    /// <summary>
    /// 申请人姓名
    /// </summary>
    [MaxLength(50)]
    [DisplayName("申请人")]
    public string? ApplyName { get; set; }

    /// <summary>
    /// 所属部门
    /// </summary>
    [MaxLength(100)]
    [DisplayName("所属部门")]
    public string? Department { get; set; }

    /// <inheritdoc />
    [DisplayName("状态")]
    public override string? BizStatus { get; set; } = "Draft";

    /// <inheritdoc />
    public override string? CurrStep { get; set; }

    /// <inheritdoc />
    public override string? CurrBy { get; set; }

    /// <inheritdoc />
    public override string? ApplyBy { get; set; }

    /// <inheritdoc />
    public override DateTime? ApplyTime { get; set; }

    /// <inheritdoc />
    public override string? VerifyBy { get; set; }

    /// <inheritdoc />
    public override DateTime? VerifyTime { get; set; }

    /// <inheritdoc />
    public override string? VerifyNote { get; set; }

    /// <summary>
    /// 数据验证。
    /// </summary>
    /// <param name="context">上下文对象。</param>
    public override Result ValidCommit(Context context)
    {
        // Base validation goes first. If it fails, its result is returned unchanged and the time
        // rule is skipped.
        var result = Validate(context);
        if (!result.IsValid)
            return result;

        // The comparison is strict, so an end equal to the start fails: 9:00 to 9:00 is rejected,
        // while 9:00 to 10:00 passes. If either time is null, the check is skipped.
        if (StartTime != null && EndTime != null && StartTime >= EndTime)
            return Result.Error("结束时间必须大于开始时间");

        // Success is returned once both checks pass. The participant count and the room get no
        // range check here, so a count of zero still passes.
        return Result.Success("验证通过");
    }
}
