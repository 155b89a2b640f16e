/*
 * HTTP client for the generic RenvaNo service covering paged queries, bulk delete, month delete
 * and entity save. Each method builds a "/RenvaNo/..." URL and posts or queries through the base
 * client's HttpClient. String options go in the query string, escaped with Uri.EscapeDataString,
 * with null sent as an empty value. The criteria, entity list or upload payload goes in the body.
 */
using Known.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace RenvaNo.Services;

[Client]
public class RenvaNoClient(HttpClient http) : ClientBase(http), IRenvaNoService
{
    /// <summary>
    /// The server chooses the month when yearMouthFieldName has no value in the criteria. The
    /// criteria object itself is sent through QueryAsync, not in the URL.
    /// </summary>
    public Task<PagingResult<T>> QueryNowAsync<T>(PagingCriteria criteria, string tableName,
        string yearMouthFieldName, string permissionKey, string permissionField = null) where T : EntityBase, new()
    {
        var url = $"?tableName={Uri.EscapeDataString(tableName ?? string.Empty)}" +
                  $"&yearMouthFieldName={Uri.EscapeDataString(yearMouthFieldName ?? string.Empty)}" +
                  $"&permissionKey={Uri.EscapeDataString(permissionKey ?? string.Empty)}" +
                  $"&permissionField={Uri.EscapeDataString(permissionField ?? string.Empty)}";
        return Http.QueryAsync<T>("/RenvaNo/QueryNowAsync" + url, criteria);
    }

    /// <summary>
    /// Same query-string layout as QueryNowAsync but a different endpoint, which applies
    /// permissions only and no month rolling.
    /// </summary>
    public Task<PagingResult<T>> QueryAllAsync<T>(PagingCriteria criteria, string tableName,
        string yearMouthFieldName, string permissionKey, string permissionField = null) where T : EntityBase, new()
    {
        var url = $"?tableName={Uri.EscapeDataString(tableName ?? string.Empty)}" +
                  $"&yearMouthFieldName={Uri.EscapeDataString(yearMouthFieldName ?? string.Empty)}" +
                  $"&permissionKey={Uri.EscapeDataString(permissionKey ?? string.Empty)}" +
                  $"&permissionField={Uri.EscapeDataString(permissionField ?? string.Empty)}";
        return Http.QueryAsync<T>("/RenvaNo/QueryAllAsync" + url, criteria);
    }

    /// <summary>
    /// The method name says DeleteMEntities but the endpoint path is "/RenvaNo/DeleteEntities".
    /// </summary>
    public Task<Result> DeleteMEntitiesAsync<T>(List<T> infos) where T : EntityBase, new()
    {
        return Http.PostAsync("/RenvaNo/DeleteEntities", infos);
    }

    public Task<Result> DeleteMonthAsync(string tableName, int month)
    {
        // The month is an int and is appended unescaped. The server rejects values outside 1–12.
        var url = $"?tableName={Uri.EscapeDataString(tableName ?? string.Empty)}&month={month}";
        return Http.PostAsync("/RenvaNo/DeleteMonth" + url, new { });
    }
    /// <summary>
    /// The file field and group names tell the server which entity property receives the uploaded
    /// file key.
    /// </summary>
    public Task<Result> SaveEntityAsync<T>(UploadInfo<T> info, string fileFieldName, string fileGroupName) where T : EntityBase, new()
    {
        var url = "?fileFieldName=" + Uri.EscapeDataString(fileFieldName ?? string.Empty) +
                  "&fileGroupName=" + Uri.EscapeDataString(fileGroupName ?? string.Empty);
        return Http.PostAsync("/RenvaNo/SaveEntity" + url, info);
    }

    /// <summary>
    /// This overload has no file options, so the server saves the entity without attaching files.
    /// </summary>
    public Task<Result> SaveEntityAsync<T>(UploadInfo<T> info) where T : EntityBase, new()
    {
        return Http.PostAsync("/RenvaNo/SaveEntity", info);
    }
}
