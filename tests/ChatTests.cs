/*
 * Exercises internal chat between users of one company. Messages are sent, a receive event is
 * published per receiver, and conversations, message lists and unread counts are read from each
 * side. Each extra user gets its own chat service switched to that user, so one test can act as
 * admin and as others in turn.
 */
using Known.Entities;
using RenvaNo.Models;
using RenvaNo.Services;

namespace Tests;

public class ChatTests
{
    /// <summary>Adds a user of the admin's company; returns the chat service as that user.</summary>
    static async Task<(IInternalChatService, SysUser)> UserAsync(TestApp app, string userName, string name)
    {
        var user = new SysUser { UserName = userName, Name = name, CompNo = "RENVANO" };
        await new Database().InsertAsync(user);
        // CurrentUser is overwritten on this service's context after it is resolved, so calls
        // through the returned service run as the new user while the admin service keeps acting as
        // admin.
        var svc = app.Get<IInternalChatService>();
        ((ServiceBase)svc).Context.CurrentUser = new UserInfo { Id = user.Id, UserName = userName, Name = name, CompNo = user.CompNo };
        return (svc, user);
    }

    [Fact]
    public async Task Send_ReachesReceiver_ListsConversationAndMessages_MarkReadClearsUnread()
    {
        using var app = await TestApp.CreateAsync();
        var admin = app.Get<IInternalChatService>();
        var (li, liUser) = await UserAsync(app, "lisi", "李四");
        // Captures published event names. The handler is removed in finally because
        // EventBus.Published is a static event and would otherwise stay attached past this test.
        var events = new List<string>();
        void OnPublished(string name, object data) => events.Add(name);
        EventBus.Published += OnPublished;
        try
        {
            Assert.True((await admin.SendMessageAsync(new InternalChatMessage { ToUserId = liUser.Id, ToUserName = "李四", Content = "你好" })).IsValid);
        }
        finally { EventBus.Published -= OnPublished; }
        // The receiver is notified under a name built from its user Id.
        Assert.Contains("ReceiveInternalChat_" + liUser.Id, events);

        // Admin's only chat user is 李四. The conversation seen by 李四 names the sender, shows the
        // text and counts one unread.
        Assert.Equal("李四", Assert.Single(await admin.GetChatUsersAsync()).Name);
        var conv = Assert.Single(await li.GetConversationsAsync());
        Assert.Equal(("管理员", "你好", 1), (conv.UserName, conv.LastMessage, conv.UnreadCount));
        Assert.Equal(1, await li.GetUnreadCountAsync());
        var msg = Assert.Single(await li.GetMessagesAsync(conv.UserId));
        // IsMine depends on the reader: false for the receiver and true for the sender.
        Assert.False(msg.IsMine);
        Assert.True(Assert.Single(await admin.GetMessagesAsync(liUser.Id)).IsMine);

        // Marking the conversation read zeroes the unread count and sets IsRead on the message.
        Assert.True((await li.MarkAsReadAsync(conv.UserId)).IsValid);
        Assert.Equal(0, await li.GetUnreadCountAsync());
        Assert.True(Assert.Single(await li.GetMessagesAsync(conv.UserId)).IsRead);
    }

    [Fact]
    public async Task ChatUsersSameCompanyEnabled_EmptyMessageRefused_UnreadCountsPerSender_LastMessageIsNewest_MarkAllRead()
    {
        using var app = await TestApp.CreateAsync();
        var admin = app.Get<IInternalChatService>();
        var (li, liUser) = await UserAsync(app, "lisi", "李四");
        var (wangSvc, wang) = await UserAsync(app, "wangwu", "王五");
        await new Database().InsertAsync(new SysUser { UserName = "off", Name = "停用", CompNo = "RENVANO", Enabled = false });
        await new Database().InsertAsync(new SysUser { UserName = "other", Name = "外司", CompNo = "OTHER" });
        // The list leaves out the caller, the disabled user and the other company's user. It is
        // sorted here because the service's order is not asserted.
        Assert.Equal(new[] { "王五", "管理员" }, (await li.GetChatUsersAsync()).Select(u => u.Name).Order(StringComparer.Ordinal));

        // A whitespace-only message is refused.
        Assert.False((await admin.SendMessageAsync(new InternalChatMessage { ToUserId = liUser.Id, Content = " " })).IsValid);
        await admin.SendMessageAsync(new InternalChatMessage { ToUserId = liUser.Id, ToUserName = "李四", Content = "一" });
        await wangSvc.SendMessageAsync(new InternalChatMessage { ToUserId = liUser.Id, ToUserName = "李四", Content = "三" });
        // Back-dates every chat row by a minute, so 一 and 三 are older than later sends. 李四's reply
        // to 王五 thus becomes that conversation's last message, while 三 stays unread.
        await new Database().ExecuteAsync("update SysInternalChat set CreateTime=@t", new { t = DateTime.Now.AddMinutes(-1) });
        await admin.SendMessageAsync(new InternalChatMessage { ToUserId = liUser.Id, ToUserName = "李四", Content = "二" });
        await li.SendMessageAsync(new InternalChatMessage { ToUserId = wang.Id, ToUserName = "王五", Content = "回复" });

        var convs = (await li.GetConversationsAsync()).ToDictionary(c => c.UserName);
        // Unread counts are per sender: 2 from admin and 1 from 王五, 3 in total. Only incoming
        // messages count, so admin has none.
        Assert.Equal(("二", 2), (convs["管理员"].LastMessage, convs["管理员"].UnreadCount));
        Assert.Equal(("回复", 1), (convs["王五"].LastMessage, convs["王五"].UnreadCount));
        Assert.Equal(3, await li.GetUnreadCountAsync());
        Assert.Equal(0, await admin.GetUnreadCountAsync());
        // Messages come oldest first.
        Assert.Equal(new[] { "一", "二" }, (await li.GetMessagesAsync(convs["管理员"].UserId)).Select(m => m.Content));

        // Marking one partner read clears only that partner's single unread; MarkAllAsReadAsync
        // clears the rest.
        await li.MarkAsReadAsync(wang.Id);
        Assert.Equal(2, await li.GetUnreadCountAsync());
        await li.MarkAllAsReadAsync();
        Assert.Equal(0, await li.GetUnreadCountAsync());
    }
}
