using Known;

namespace RenvaNo.Entities;

/// <summary>
/// 内部聊天实体。
/// </summary>
[DisplayName("内部聊天")]
public class SysInternalChat : EntityBase
{
    /// <summary>
    /// 发送人。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("发送人")]
    public string FromUserId { get; set; }

    /// <summary>
    /// 发送人姓名。
    /// </summary>
    [MaxLength(50)]
    [DisplayName("发送人姓名")]
    public string FromUserName { get; set; }

    /// <summary>
    /// 接收人。
    /// </summary>
    [Required, MaxLength(50)]
    [DisplayName("接收人")]
    public string ToUserId { get; set; }

    /// <summary>
    /// 接收人姓名。
    /// </summary>
    [MaxLength(50)]
    [DisplayName("接收人姓名")]
    public string ToUserName { get; set; }

    /// <summary>
    /// 会话ID。
    /// </summary>
    [Required, MaxLength(100)]
    [DisplayName("会话ID")]
    public string ConversationId { get; set; }

    /// <summary>
    /// 消息内容。
    /// </summary>
    [DisplayName("消息内容")]
    public string Content { get; set; }

    /// <summary>
    /// 是否已读。
    /// </summary>
    [DisplayName("是否已读")]
    public bool IsRead { get; set; }

    /// <summary>
    /// 阅读时间。
    /// </summary>
    [DisplayName("阅读时间")]
    public DateTime? ReadTime { get; set; }
}
