/*
 * Starts the real web host on a loopback port with its own database file and upload folder. Each
 * module's HTTP client is then called against it, so routes, serialization and services run
 * together. ServedApp owns the host and one HttpClient. Client looks up the module's client class
 * by name in the interface's assembly and builds it over that HttpClient. Some tests also write
 * with Database directly, and the served host sees those rows.
 */
using Finance.Entities;
using Finance.Services;
using Known.Entities;
using Microsoft.AspNetCore.Builder;
using RenvaNo.Entities.OA;
using RenvaNo.Models;
using RenvaNo.Services;
using RenvaNo.Services.OA;

namespace Tests;

/// <summary>
/// The program served on 127.0.0.1 with a new database; each module's client calls its routes.
/// </summary>
public sealed class ServedApp : IAsyncDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "renvano-tests", Guid.NewGuid().ToString("N"));
    private WebApplication app;
    private HttpClient http;

    public static async Task<ServedApp> StartAsync()
    {
        var served = new ServedApp();
        // Port 0 lets the system choose a free port; the address actually bound is read back from
        // Urls after start, and both paths lie in this instance's own folder.
        served.app = await Web.AppStart.CreateAsync(["--applicationName", "Web", "--urls", "http://127.0.0.1:0", "--Database", Path.Combine(served.root, "app.db"), "--UploadPath", Path.Combine(served.root, "up")]);
        await served.app.StartAsync();
        served.http = new HttpClient { BaseAddress = new Uri(served.app.Urls.First()) };
        return served;
    }

    /// <summary>Creates the module's [Client] class over the served address.</summary>
    public T Client<T>(string name) => (T)Activator.CreateInstance(typeof(T).Assembly.GetTypes().Single(t => t.Name == name), http);

    /// <summary>
    /// The client goes first and then the host; pools are cleared so SQLite lets go of the file
    /// before the folder is deleted, and an IOException there is ignored.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        http.Dispose();
        await app.StopAsync();
        await app.DisposeAsync();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(root, true); } catch (IOException) { }
    }
}

public class WebApiTests
{
    [Fact]
    public async Task FinanceClient_SavesAccountAndListsIt()
    {
        await using var app = await ServedApp.StartAsync();
        var client = app.Client<IFinanceService>("FinanceClient");
        Assert.True((await client.SaveAccountAsync(new FinAccount { Code = "660201", Name = "办公费", CategoryId = "5" })).IsValid);
        var accounts = await client.GetAccountsAsync();
        // The count includes accounts that existed before this save.
        Assert.Equal((33, "办公费"), (accounts.Count, accounts.Single(a => a.Code == "660201").Name));
    }

    [Fact]
    public async Task OAClient_SavesAndSubmitsLeave_ApprovalClientApprovesIt()
    {
        await using var app = await ServedApp.StartAsync();
        var oa = app.Client<IOAService>("OAClient");
        var approval = app.Client<IApprovalService>("ApprovalClient");
        var leave = new LeaveRequest { LeaveType = "年假", StartDate = DateTime.Today, EndDate = DateTime.Today, Days = 1, Reason = "休息" };
        var saved = await oa.SaveLeaveRequestAsync(leave);
        Assert.True(saved.IsValid, saved.Message);
        // The saved copy returned by the server carries the Id used for the later calls.
        leave = saved.DataAs<LeaveRequest>();
        Assert.True((await oa.SubmitLeaveRequestAsync(leave)).IsValid);
        Assert.Equal("Verifing", (await oa.GetLeaveRequestAsync(leave.Id)).BizStatus);

        var task = Assert.Single((await approval.GetMyPendingTasksAsync(new PagingCriteria())).PageData);
        task.Comment = "同意";
        // Approving the one pending task finishes the single-approver path: the leave ends in Pass
        // and no task is left.
        Assert.True((await approval.ApprovePassAsync(task)).IsValid);
        Assert.Equal("Pass", (await oa.GetLeaveRequestAsync(leave.Id)).BizStatus);
        Assert.Empty((await approval.GetMyPendingTasksAsync(new PagingCriteria())).PageData);
        // QueryFormDataByFormDefAsync returns no rows for the leave form.
        Assert.Equal(0, (await approval.QueryFormDataByFormDefAsync("FormDef_Leave", new PagingCriteria())).TotalCount);
    }

    [Fact]
    public async Task InternalChatClient_SendsAndReads()
    {
        await using var app = await ServedApp.StartAsync();
        var li = new SysUser { UserName = "lisi", Name = "李四", CompNo = "RENVANO" };
        await new Database().InsertAsync(li);
        var chat = app.Client<IInternalChatService>("InternalChatClient");
        // The only chat user listed is the inserted user, not the calling admin.
        Assert.Equal(li.Id, Assert.Single(await chat.GetChatUsersAsync()).Id);
        Assert.True((await chat.SendMessageAsync(new InternalChatMessage { ToUserId = li.Id, ToUserName = li.Name, Content = "你好" })).IsValid);
        Assert.Equal("你好", Assert.Single(await chat.GetMessagesAsync(li.Id)).Content);
        Assert.Equal("你好", Assert.Single(await chat.GetConversationsAsync()).LastMessage);
        // The sender's own message does not count as unread for them.
        Assert.Equal(0, await chat.GetUnreadCountAsync());
        Assert.True((await chat.MarkAsReadAsync(li.Id)).IsValid);
        Assert.True((await chat.MarkAllAsReadAsync()).IsValid);
    }

    [Fact]
    public async Task RenvaNoClient_DeletesMonth()
    {
        await using var app = await ServedApp.StartAsync();
        var db = new Database();
        await db.CreateTableAsync<RnMonthRow>();
        // One row in the current month, so deleting that month through the client reports exactly
        // one record.
        await db.InsertAsync(new RnMonthRow { YearMouth = DateTime.Now.ToString("yyyy-MM") });
        var client = app.Client<IRenvaNoService>("RenvaNoClient");
        Assert.Equal("已删除 1 条记录。", (await client.DeleteMonthAsync(nameof(RnMonthRow), DateTime.Now.Month)).Message);
    }
}
