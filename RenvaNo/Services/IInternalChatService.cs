using RenvaNo.Models;
using Known.Entities;

namespace RenvaNo.Services;

/// <summary>
/// 站内聊天服务接口。
/// </summary>
public interface IInternalChatService : IService
{
    /// <summary>
    /// 发送消息。
    /// </summary>
    /// <param name="info">消息</param>
    /// <returns>发送结果</returns>
    Task<Result> SendMessageAsync(InternalChatMessage info);

    /// <summary>
    /// 获取当前用户的会话列表。
    /// </summary>
    /// <returns>会话列表</returns>
    Task<List<ConversationView>> GetConversationsAsync();

    /// <summary>
    /// 获取与指定用户的消息记录。
    /// </summary>
    /// <param name="targetUserId">对方用户ID</param>
    /// <returns>消息列表</returns>
    Task<List<InternalChatMessage>> GetMessagesAsync(string targetUserId);

    /// <summary>
    /// 获取当前用户的未读消息数。
    /// </summary>
    /// <returns>未读数</returns>
    Task<int> GetUnreadCountAsync();

    /// <summary>
    /// 将来自指定用户的消息标记为已读。
    /// </summary>
    /// <param name="targetUserId">对方用户ID</param>
    /// <returns>标记结果</returns>
    Task<Result> MarkAsReadAsync(string targetUserId);

    /// <summary>
    /// 将当前用户的全部消息标记为已读。
    /// </summary>
    /// <returns>标记结果</returns>
    Task<Result> MarkAllAsReadAsync();

    /// <summary>
    /// 获取可聊天的用户列表（同公司、已启用、不含自己）。
    /// </summary>
    /// <returns>用户列表</returns>
    Task<List<SysUser>> GetChatUsersAsync();
}
