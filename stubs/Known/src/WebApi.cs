// Stand-in for the Known framework: serves the public methods of the registered modules' [WebApi]
// services over HTTP at /{Name without "Service"}/{Method without "Async"}, the routes the *Client
// classes call: GET binds the query string, POST binds the JSON body (and the query string).
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Known;

/// <summary>
/// WebApi路由注册。
/// </summary>
public static class WebApiExtension
{
    /// <summary>
    /// 映射所有 [WebApi] 服务的非泛型公开方法，以当前登录用户调用。
    /// </summary>
    public static IEndpointRouteBuilder MapKnownApi(this IEndpointRouteBuilder app)
    {
        var types = Config.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.GetCustomAttribute<WebApiAttribute>() != null);
        foreach (var type in types)
        {
            var name = type.Name.EndsWith("Service") ? type.Name[..^"Service".Length] : type.Name;
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                              .Where(m => !m.IsGenericMethod && !m.IsSpecialName);
            foreach (var method in methods)
            {
                var action = method.Name.EndsWith("Async") ? method.Name[..^"Async".Length] : method.Name;
                app.MapMethods($"/{name}/{action}", ["GET", "POST"], context => InvokeAsync(context, type, method));
            }
        }
        return app;
    }

    private static async Task InvokeAsync(HttpContext context, Type type, MethodInfo method)
    {
        var service = context.RequestServices.GetRequiredService(type);
        JsonElement? body = null;
        // A POST may come without a body (values in the query string), with or without a length.
        var text = HttpMethods.IsPost(context.Request.Method) ? await new StreamReader(context.Request.Body).ReadToEndAsync() : "";
        if (!string.IsNullOrWhiteSpace(text))
            body = JsonDocument.Parse(text).RootElement.Clone();

        var parameters = method.GetParameters();
        var args = parameters.Select(p => GetArgument(context, p, body, parameters.Count(q => !context.Request.Query.ContainsKey(q.Name)))).ToArray();
        var task = (Task)method.Invoke(service, args);
        await task;
        var result = task.GetType().GetProperty("Result")?.GetValue(task);
        if (result == null)
        {
            context.Response.StatusCode = StatusCodes.Status204NoContent;
            return;
        }
        await context.Response.WriteAsJsonAsync(result, result.GetType(), Json.Options);
    }

    private static object GetArgument(HttpContext context, ParameterInfo parameter, JsonElement? body, int count)
    {
        if (context.Request.Query.TryGetValue(parameter.Name, out var value))
            return Utils.ConvertType(parameter.ParameterType, value.ToString());
        if (body is not JsonElement json || json.ValueKind == JsonValueKind.Null)
            return parameter.HasDefaultValue ? parameter.DefaultValue : null;
        if (json.ValueKind == JsonValueKind.Object && (count > 1 || Data.Database.IsSimple(parameter.ParameterType)))
        {
            var property = json.EnumerateObject().FirstOrDefault(p => p.Name.Equals(parameter.Name, StringComparison.OrdinalIgnoreCase));
            return property.Value.ValueKind == JsonValueKind.Undefined ? null : property.Value.Deserialize(parameter.ParameterType, Json.Options);
        }
        return json.Deserialize(parameter.ParameterType, Json.Options);
    }
}
