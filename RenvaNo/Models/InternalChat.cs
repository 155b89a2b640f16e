/*
 * Two plain models: one chat message with sender, recipient, conversation, read state and creation
 * time, and one conversation summary with last message, last time and unread count.
 */
namespace RenvaNo.Models;

/// <summary>
/// 内部消息传输模型（用于WS广播和列表展示）。
/// </summary>
public class InternalChatMessage
{
    /// <summary>
    /// Id, ConversationId and Content are non-nullable by type but start as null until assigned.
    /// </summary>
    public string Id { get; set; } = null!;
    public string? FromUserId { get; set; }
    public string? FromUserName { get; set; }
    public string? ToUserId { get; set; }
    public string? ToUserName { get; set; }
    public string ConversationId { get; set; } = null!;
    public string Content { get; set; } = null!;
    public bool IsRead { get; set; }
    public DateTime? ReadTime { get; set; }
    public DateTime CreateTime { get; set; }
    public bool IsMine { get; set; }
}

/// <summary>
/// 会话列表视图。
/// </summary>
public class ConversationView
{
    /// <summary>
    /// UserId and UserName likewise start as null despite their non-nullable types.
    /// </summary>
    public string UserId { get; set; } = null!;
    public string UserName { get; set; } = null!;
    public string? LastMessage { get; set; }
    public DateTime LastTime { get; set; }
    public int UnreadCount { get; set; }
}
