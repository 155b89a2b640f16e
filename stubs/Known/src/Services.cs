// Stand-in for the Known framework: the service base class, the request context with the
// signed-in user, and the HTTP client base class with its calls. Written from the callers here.
using System.Net.Http.Json;
using Known.Data;
using Known.Entities;

namespace Known
{
    /// <summary>
    /// 请求上下文，含当前用户。
    /// </summary>
    public class Context
    {
        public UserInfo CurrentUser { get; set; }
    }

    /// <summary>
    /// 服务接口标记。
    /// </summary>
    public interface IService { }

    /// <summary>
    /// 服务基类。
    /// </summary>
    public abstract class ServiceBase(Context context) : IService
    {
        private Database database;

        public Context Context { get; } = context;
        public UserInfo CurrentUser => Context?.CurrentUser;

        /// <summary>
        /// 当前服务的数据库访问实例。
        /// </summary>
        public Database Database
        {
            get => database ??= new Database(CurrentUser);
            set => database = value;
        }
    }

    /// <summary>
    /// HTTP客户端基类。
    /// </summary>
    public abstract class ClientBase(HttpClient http)
    {
        public HttpClient Http { get; } = http;
    }

    /// <summary>
    /// 消息推送服务的替身：在进程内把消息交给订阅者，没有订阅者时不做任何事。
    /// </summary>
    public class NotifyService : Services.INotifyService
    {
        /// <summary>
        /// 推送消息时调用，参数为用户名、方法名和数据。
        /// </summary>
        public static event Action<string, string, object> Sent;

        public Task SendAsync(string userName, string method, object data)
        {
            Sent?.Invoke(userName, method, data);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// 登录的替身：不做身份验证，以安装时创建的管理员作为当前用户。
    /// </summary>
    public static class SignIn
    {
        /// <summary>
        /// 管理员账号。
        /// </summary>
        public static string AdminName { get; set; } = "admin";

        /// <summary>
        /// 取得管理员用户信息，未安装时返回空。
        /// </summary>
        public static UserInfo GetUser()
        {
            if (string.IsNullOrEmpty(Database.ConnectionString))
                return null;
            var db = new Database();
            var user = db.QueryAsync<SysUser>("select * from [SysUser] where UserName=@UserName", new { UserName = AdminName }).GetAwaiter().GetResult();
            return user == null ? null : ToUserInfo(user);
        }

        internal static UserInfo ToUserInfo(SysUser user) => new()
        {
            Id = user.Id,
            UserName = user.UserName,
            Name = user.Name,
            AppId = user.AppId,
            CompNo = user.CompNo,
            OrgNo = user.OrgNo,
            Role = user.Role
        };
    }
}

namespace Known.Extensions
{
    /// <summary>
    /// HTTP客户端扩展方法，按服务路由收发JSON。
    /// </summary>
    public static class HttpExtension
    {
        public static async Task<PagingResult<T>> QueryAsync<T>(this HttpClient http, string url, PagingCriteria criteria)
        {
            var response = await http.PostAsJsonAsync(url, criteria, Json.Options);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<PagingResult<T>>(Json.Options);
        }

        public static async Task<T> GetAsync<T>(this HttpClient http, string url)
        {
            var response = await http.GetAsync(url);
            response.EnsureSuccessStatusCode();
            if (response.Content.Headers.ContentLength == 0)
                return default;
            return await response.Content.ReadFromJsonAsync<T>(Json.Options);
        }

        public static async Task<Result> PostAsync(this HttpClient http, string url, object data = null)
        {
            var response = await http.PostAsync(url, JsonContent.Create(data, data?.GetType() ?? typeof(object), options: Json.Options));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<Result>(Json.Options);
        }
    }
}

namespace Known.Services
{
    /// <summary>
    /// 消息推送服务。
    /// </summary>
    public interface INotifyService
    {
        Task SendAsync(string userName, string method, object data);
    }
}
