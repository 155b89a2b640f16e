/*
 * Server-side one-to-one chat between users, backed by the SysInternalChat table and scoped to the
 * logged-in user. Sending a message stores a row keyed by a conversation id built from the sorted
 * pair of user ids. It then pushes the message to the recipient through the event bus and the
 * notify service. Reading calls either list conversations grouped by counterpart or load one
 * conversation's history. The mark-as-read calls update IsRead and ReadTime on the stored rows.
 * Every public method first checks CurrentUser and returns an error, empty list or zero when no
 * user is logged in.
 */
using Known.Extensions;
using RenvaNo.Entities;
using RenvaNo.Models;
using Known.Entities;
using Known.Services;

namespace RenvaNo.Services;

[WebApi]
[Service]
internal class InternalChatService(Context context, INotifyService notify) : ServiceBase(context), IInternalChatService
{
    /// <summary>
    /// Validation order matters: empty or whitespace content is rejected before the login check, so
    /// an anonymous empty message reports the content error.
    /// </summary>
    public async Task<Result> SendMessageAsync(InternalChatMessage info)
    {
        if (string.IsNullOrWhiteSpace(info.Content))
            return Result.Error("消息内容不能为空");
        var user = CurrentUser;
        if (user == null)
            return Result.Error("用户未登录");
        // Both directions of a chat map to the same id, so replies land in the same conversation.
        var conversationId = GetConversationId(user.Id, info.ToUserId);

        var entity = new SysInternalChat
        {
            FromUserId = user.Id,
            FromUserName = user.Name,
            ToUserId = info.ToUserId,
            ToUserName = info.ToUserName,
            ConversationId = conversationId,
            Content = info.Content,
            IsRead = false
        };
        // The pushed message reuses entity.Id after saving. CreateTime is taken from the local
        // clock, not read back from the stored row.
        await Database.SaveAsync(entity);
        // 记录消息
        var result = new InternalChatMessage
        {
            Id = entity.Id,
            FromUserId = user.Id,
            FromUserName = user.Name,
            ToUserId = info.ToUserId,
            ToUserName = info.ToUserName,
            ConversationId = conversationId,
            Content = info.Content,
            IsRead = false,
            CreateTime = DateTime.Now,
            IsMine = false
        };

        // 通过 EventBus 推送给目标用户
        EventBus.Publish("ReceiveInternalChat_" + info.ToUserId, result);

        // 通过 INotifyService 推送给目标用户
        await notify.SendAsync(info.ToUserName, "ReceiveInternalChat", result);

        return Result.Success("发送成功");
    }

    /// <summary>
    /// Builds the conversation list in two stages. One grouped SQL query finds each counterpart and
    /// the latest message time, newest first. Then, for every row, two more queries fetch that
    /// conversation's last message and its unread count. The number of database round trips
    /// therefore grows with the number of conversations.
    /// </summary>
    public async Task<List<ConversationView>> GetConversationsAsync()
    {
        var user = CurrentUser;
        if (user == null) return [];

        var result = new List<ConversationView>();
        await Database.QueryActionAsync(async db =>
        {
            // 获取所有涉及当前用户的会话
            var sql = @"
                SELECT 
                    CASE WHEN FromUserId = @userId THEN ToUserId ELSE FromUserId END AS UserId,
                    CASE WHEN FromUserId = @userId THEN ToUserName ELSE FromUserName END AS UserName,
                    MAX(CreateTime) AS LastTime
                FROM SysInternalChat 
                WHERE (FromUserId = @userId OR ToUserId = @userId)
                GROUP BY 
                    CASE WHEN FromUserId = @userId THEN ToUserId ELSE FromUserId END,
                    CASE WHEN FromUserId = @userId THEN ToUserName ELSE FromUserName END
                ORDER BY LastTime DESC";

            var list = await db.QueryListAsync<Dictionary<string, object>>(sql, new { userId = user.Id });
            foreach (var row in list)
            {
                var uid = row["UserId"]?.ToString();
                var uname = row["UserName"]?.ToString();
                var lastTime = Convert.ToDateTime(row["LastTime"]);

                // 获取该会话最后一条消息内容
                var lastMsg = await db.Query<SysInternalChat>()
                    .Where(d => (d.FromUserId == user.Id && d.ToUserId == uid) || (d.FromUserId == uid && d.ToUserId == user.Id))
                    .OrderByDescending(d => d.CreateTime).FirstAsync();

                // 获取未读数
                var unreadCount = await db.CountAsync<SysInternalChat>(d => d.ToUserId == user.Id && d.FromUserId == uid && !d.IsRead);

                result.Add(new ConversationView
                {
                    UserId = uid ?? "",
                    UserName = uname ?? "",
                    LastMessage = lastMsg?.Content ?? "",
                    LastTime = lastTime,
                    UnreadCount = unreadCount
                });
            }
        });
        return result;
    }

    /// <summary>
    /// Loads one conversation oldest first by its derived conversation id. IsMine is computed per
    /// message by comparing the sender with the current user.
    /// </summary>
    public async Task<List<InternalChatMessage>> GetMessagesAsync(string targetUserId)
    {
        var user = CurrentUser;
        if (user == null) return [];

        var conversationId = GetConversationId(user.Id, targetUserId);

        var list = await Database.Query<SysInternalChat>()
            .Where(d => d.ConversationId == conversationId)
            .OrderBy(d => d.CreateTime)
            .ToListAsync();

        return list.Select(m => new InternalChatMessage
        {
            Id = m.Id,
            FromUserId = m.FromUserId,
            FromUserName = m.FromUserName,
            ToUserId = m.ToUserId,
            ToUserName = m.ToUserName,
            ConversationId = m.ConversationId,
            Content = m.Content,
            IsRead = m.IsRead,
            ReadTime = m.ReadTime,
            CreateTime = m.CreateTime,
            IsMine = m.FromUserId == user.Id
        }).ToList();
    }

    /// <summary>
    /// Counts unread messages addressed to the current user across all conversations.
    /// </summary>
    public async Task<int> GetUnreadCountAsync()
    {
        var user = CurrentUser;
        if (user == null) return 0;
        return await Database.CountAsync<SysInternalChat>(d => d.ToUserId == user.Id && !d.IsRead);
    }

    /// <summary>
    /// Marks read only the messages the target user sent to the current user, regardless of their
    /// previous IsRead value.
    /// </summary>
    public async Task<Result> MarkAsReadAsync(string targetUserId)
    {
        var user = CurrentUser;
        if (user == null) return Result.Error("用户未登录");
        var sql = "UPDATE SysInternalChat SET IsRead = 'True', ReadTime = @now WHERE ToUserId = @toUserId AND FromUserId = @fromUserId";
        await Database.ExecuteAsync(sql, new { now = DateTime.Now, toUserId = user.Id, fromUserId = targetUserId });

        // 通过 EventBus 推送已读通知给发送方（目标用户）
        EventBus.Publish("ReadInternalChat_" + targetUserId, user.Id);

        return Result.Success("");
    }

    /// <summary>
    /// Marks every incoming message read. Unlike MarkAsReadAsync, it publishes no read
    /// notification.
    /// </summary>
    public async Task<Result> MarkAllAsReadAsync()
    {
        var user = CurrentUser;
        if (user == null) return Result.Error("用户未登录");
        var sql = "UPDATE SysInternalChat SET IsRead = 'True', ReadTime = @now WHERE ToUserId = @userId";
        await Database.ExecuteAsync(sql, new { now = DateTime.Now, userId = user.Id });
        return Result.Success("");
    }

    /// <summary>
    /// Lists enabled users of the same CompNo as the current user, excluding the user themself,
    /// sorted by name.
    /// </summary>
    public async Task<List<SysUser>> GetChatUsersAsync()
    {
        var user = CurrentUser;
        if (user == null) return [];

        return await Database.Query<SysUser>()
            .Where(d => d.CompNo == user.CompNo && d.Id != user.Id && d.Enabled)
            .OrderBy(d => d.Name)
            .ToListAsync();
    }

    /// <summary>
    /// Sorts the two ids and joins them with "_". For example, ("u2", "u1") and ("u1", "u2") both
    /// give "u1_u2".
    /// </summary>
    private static string GetConversationId(string uid1, string uid2)
    {
        var ids = new[] { uid1, uid2 };
        Array.Sort(ids);
        return string.Join("_", ids);
    }
}
