/*
 * Client-side implementation of the internal chat service that forwards each call over HTTP to the
 * matching "/InternalChat/..." endpoint and returns the deserialized reply. It holds no state of
 * its own. Every method is a single GET or POST through the shared client from the base class.
 */
using Known.Extensions;
using RenvaNo.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using RenvaNo.Entities;
using Known.Entities;

namespace RenvaNo.Services;

[Client]
internal class InternalChatClient(HttpClient http) : ClientBase(http), IInternalChatService
{
    public Task<Result> SendMessageAsync(InternalChatMessage info)
    {
        return Http.PostAsync("/InternalChat/SendMessage", info);
    }

    public Task<List<ConversationView>> GetConversationsAsync()
    {
        return Http.GetAsync<List<ConversationView>>("/InternalChat/GetConversations");
    }

    public Task<List<InternalChatMessage>> GetMessagesAsync(string targetUserId)
    {
        // The target user id is placed in the query string as given, without escaping.
        return Http.GetAsync<List<InternalChatMessage>>($"/InternalChat/GetMessages?targetUserId={targetUserId}");
    }

    public Task<int> GetUnreadCountAsync()
    {
        return Http.GetAsync<int>("/InternalChat/GetUnreadCount");
    }

    public Task<Result> MarkAsReadAsync(string targetUserId)
    {
        // The target user id travels in the query string, so the POST body is only an empty
        // object.
        return Http.PostAsync($"/InternalChat/MarkAsRead?targetUserId={targetUserId}", new { });
    }

    public Task<Result> MarkAllAsReadAsync()
    {
        return Http.PostAsync("/InternalChat/MarkAllAsRead", new { });
    }

    public Task<List<SysUser>> GetChatUsersAsync()
    {
        return Http.GetAsync<List<SysUser>>("/InternalChat/GetChatUsers");
    }   
}
