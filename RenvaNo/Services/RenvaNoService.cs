/*
 * Server side of the generic service, shared by many tables through generic entity types. Paged
 * queries first pass through PagePermissionHelper, and a refused permission yields an empty page.
 * QueryNow then fills in a year-month filter when the caller leaves it blank. Static overloads
 * taking a ServiceBase let other services reuse delete and save with their own Database and
 * Context, and the instance methods delegate to them with this. File cleanup and attachment happen
 * inside the same database transaction as the row changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Known.Data;
using Known.Extensions;

namespace RenvaNo.Services;

/// <summary>
/// 通用服务（按年月滚动查询 + 全量查询 + 批量删除）。
/// </summary>
[WebApi]
[Service]
public class RenvaNoService(Context context) : ServiceBase(context), IRenvaNoService
{
    public Task<PagingResult<T>> QueryNowAsync<T>(PagingCriteria criteria, string tableName,
        string yearMouthFieldName, string permissionKey, string permissionField = null) where T : EntityBase, new()
    {
        // Delegates to the overload that takes a ServiceBase, passing this service as the
        // permission and database context.
        return QueryNowAsync<T>(svc: this, criteria, tableName, yearMouthFieldName, permissionKey, permissionField);
    }
    public async Task<PagingResult<T>> QueryNowAsync<T>(ServiceBase svc, PagingCriteria criteria,
        string tableName, string yearMouthFieldName, string permissionKey, string permissionField = null)
        where T : EntityBase, new()
    {
        criteria ??= new PagingCriteria();
        if (!await PagePermissionHelper.ApplyPermissionAsync(svc, criteria, permissionKey, permissionField))
            return new PagingResult<T>
            {
                TotalCount = 0,
                PageData = []
            };
        // A missing condition, an empty value or "~" (a range with neither bound) all count as no
        // month chosen.
        var yearMouthQuery = criteria.Query.FirstOrDefault(q => q.Id == yearMouthFieldName);
        if (yearMouthQuery == null || string.IsNullOrWhiteSpace(yearMouthQuery.Value) || yearMouthQuery.Value == "~")
        {
            // Starts at the current month and steps back one month per try, for at most 12 tries
            // (the current month plus 11 earlier ones). It returns the first page that has rows.
            var loopDate = DateTime.Now;
            var maxAttempts = 12; // 最多往前滚 12 个月，防止无数据时死循环
            for (var i = 0; i < maxAttempts; i++)
            {
                var monthStart = new DateTime(loopDate.Year, loopDate.Month, 1);
                var yearMouth = monthStart.ToString("yyyy-MM");
                // The month filter is set only for the query and then reset to "" before
                // returning. This keeps the caller's criteria from keeping the forced month, so
                // the next call rolls again.
                criteria.SetQuery(yearMouthFieldName, yearMouth);
                var pageData = await Database.QueryPageAsync<T>(criteria);
                yearMouth = "";
                criteria.SetQuery(yearMouthFieldName, yearMouth);
                if (pageData is { PageData: not null } && pageData.PageData.Any())
                    return pageData;
                // 没查到 -> 向前滚一个月
                loopDate = loopDate.AddMonths(-1);
            }

            return new PagingResult<T>
            {
                TotalCount = 0,
                PageData = []
            };
        }
        // When the caller supplied a month, the criteria is queried unchanged.
        return await Database.QueryPageAsync<T>(criteria);
    }

    public Task<PagingResult<T>> QueryAllAsync<T>(PagingCriteria criteria, string tableName,
        string yearMouthFieldName, string permissionKey, string permissionField = null) where T : EntityBase, new()
    {
        return QueryAllAsync<T>(svc: this, criteria, tableName, yearMouthFieldName, permissionKey, permissionField);
    }
    /// <summary>
    /// Applies permissions and runs the paged query with the criteria exactly as given, with no
    /// month defaulting.
    /// </summary>
    public async Task<PagingResult<T>> QueryAllAsync<T>(ServiceBase svc, PagingCriteria criteria,
        string tableName, string yearMouthFieldName, string permissionKey, string permissionField = null)
        where T : EntityBase, new()
    {
        criteria ??= new PagingCriteria();
        if (!await PagePermissionHelper.ApplyPermissionAsync(svc, criteria, permissionKey, permissionField))
            return new PagingResult<T>
            {
                TotalCount = 0,
                PageData = []
            };
        return await Database.QueryPageAsync<T>(criteria);
    }

    /// <summary>
    ///批量删除信息
    /// </summary>
    public static async Task<Result> DeleteMEntitiesAsync<T>(ServiceBase svc, List<T> infos)
        where T : EntityBase, new()
    {
        if (infos == null || infos.Count == 0)
            return Result.Error("请至少选择一条记录进行操作！");
        // Uses the passed service's database so other services can reuse this helper.
        var database = svc.Database;
        List<string> oldFiles = [];
        // oldFiles only collects file paths inside the transaction. The physical files are removed
        // after a successful commit, so a rollback leaves both rows and files intact.
        var result = await database.TransactionAsync("删除", async db =>
        {
            foreach (var info in infos)
            {
                //Entity删除src里的文件
                await db.DeleteFilesAsync(info.Id, oldFiles);
                await db.DeleteAsync<T>(info.Id);
            }
        });
        if (result.IsValid) AttachFile.DeleteFiles(oldFiles);
        return result;
    }

    public static async Task<Result> SaveEntityAsync<T>(ServiceBase svc, UploadInfo<T> info, string fileFieldName, string fileGroupName)
        where T : EntityBase, new()
    {
        var database = svc.Database;
        // Loads the stored row by id, or starts a new one when none exists. FillModel then copies
        // the submitted values onto it, so the row is validated and saved as a whole.
        var model = await database.QueryByIdAsync<T>(info.Model.Id) ?? new T();
        model.FillModel(info.Model);
        var result = model.Validate(svc.Context);
        if (!result.IsValid) return result;
        // When Files is null, attachFiles stays null and is passed on as is.
        var attachFiles = info.Files?.GetAttachFiles(fileFieldName, fileGroupName);
        return await database.TransactionAsync("保存", async db =>
        {
            // After files are added, the callback writes the file key into the property named
            // fileFieldName via reflection. If no such property exists, the null-conditional skips
            // the write.
            await db.AddFilesAsync(attachFiles, model.Id, key => typeof(T).GetProperty(fileFieldName)?.SetValue(model, key));
            await db.SaveAsync(model);
            // Copies the saved id back into the caller's model, which is also passed to
            // TransactionAsync as the result data.
            info.Model.Id = model.Id;
        }, info.Model);
    }
    public static async Task<Result> SaveEntityAsync<T>(ServiceBase svc, UploadInfo<T> info)
        where T : EntityBase, new()
    {
        var database = svc.Database;
        var model = await database.QueryByIdAsync<T>(info.Model.Id) ?? new T();
        model.FillModel(info.Model);
        var result = model.Validate(svc.Context);
        if (!result.IsValid) return result;
        return await database.TransactionAsync("保存", async db =>
        {
            await db.SaveAsync(model);
            info.Model.Id = model.Id;
        }, info.Model);
    }

    public Task<Result> DeleteMEntitiesAsync<T>(List<T> infos) where T : EntityBase, new()
    {
        return DeleteMEntitiesAsync(this, infos);
    }

    public async Task<Result> DeleteMonthAsync(string tableName, int month)
    {
        if (month < 1 || month > 12)
            return Result.Error("月份无效");
        // The table name is interpolated directly into SQL, so only letters, digits and
        // underscores are accepted.
        if (string.IsNullOrWhiteSpace(tableName) || !tableName.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
            return Result.Error("表名无效");
        // The year is always the current year. For example, month 3 gives the key "yyyy-03" with
        // the current year, and every row whose YearMouth starts with it is deleted.
        var year = DateTime.Now.Year;
        var monthStart = new DateTime(year, month, 1);
        var monthKey = monthStart.ToString("yyyy-MM");
        try
        {
            // affected is captured by the transaction lambda so the success message can report the
            // row count.
            var affected = 0;
            var result = await Database.TransactionAsync($"删除 {year} 年 {month} 月 {tableName} 数据", async trx =>
            {
                var sql = $"DELETE FROM {tableName} WHERE  YearMouth like '{monthKey}%'";
                affected = await trx.ExecuteAsync(sql);
            });
            if (!result.IsValid)
                return result;
            return Result.Success($"已删除 {affected} 条记录。");
        }
        catch (Exception ex)
        {
            return Result.Error(ex.Message);
        }
    }

    /// <summary>
    /// Both SaveEntityAsync instance overloads delegate to the static versions with this service.
    /// </summary>
    public Task<Result> SaveEntityAsync<T>(UploadInfo<T> info, string fileFieldName, string fileGroupName) where T : EntityBase, new()
    {
        return SaveEntityAsync(this, info, fileFieldName, fileGroupName);
    }

    public Task<Result> SaveEntityAsync<T>(UploadInfo<T> info) where T : EntityBase, new()
    {
        return SaveEntityAsync(this, info);
    }
}
