namespace RenvaNo.Services;

/// <summary>
/// 通用服务接口（按年月滚动查询 + 全量查询 + 批量删除 + 保存）。
/// </summary>
public interface IRenvaNoService : IService
{
    /// <summary>
    /// 按年月查询当前数据，未指定年月时从本月起向前滚动查找有数据的月份。
    /// </summary>
    /// <param name="criteria">分页查询条件</param>
    /// <param name="tableName">表名</param>
    /// <param name="yearMouthFieldName">年月字段名</param>
    /// <param name="permissionKey">权限字典类别</param>
    /// <param name="permissionField">按部门过滤的字段名</param>
    /// <returns>分页列表结果</returns>
    Task<PagingResult<T>> QueryNowAsync<T>(PagingCriteria criteria, string tableName,
        string yearMouthFieldName, string permissionKey, string permissionField = null) where T : EntityBase, new();

    /// <summary>
    /// 按权限查询全部数据。
    /// </summary>
    /// <param name="criteria">分页查询条件</param>
    /// <param name="tableName">表名</param>
    /// <param name="yearMouthFieldName">年月字段名</param>
    /// <param name="permissionKey">权限字典类别</param>
    /// <param name="permissionField">按部门过滤的字段名</param>
    /// <returns>分页列表结果</returns>
    Task<PagingResult<T>> QueryAllAsync<T>(PagingCriteria criteria, string tableName,
        string yearMouthFieldName, string permissionKey, string permissionField = null) where T : EntityBase, new();

    /// <summary>
    /// 批量删除信息（含附件）。
    /// </summary>
    /// <param name="infos">实体列表</param>
    /// <returns>删除结果</returns>
    Task<Result> DeleteMEntitiesAsync<T>(List<T> infos) where T : EntityBase, new();

    /// <summary>
    /// 删除本年指定月份的表数据。
    /// </summary>
    /// <param name="tableName">表名</param>
    /// <param name="month">月份（1-12）</param>
    /// <returns>删除结果</returns>
    Task<Result> DeleteMonthAsync(string tableName, int month);

    /// <summary>
    /// 保存实体及其附件。
    /// </summary>
    /// <param name="info">上传信息</param>
    /// <param name="fileFieldName">附件字段名</param>
    /// <param name="fileGroupName">附件分组名</param>
    /// <returns>保存结果</returns>
    Task<Result> SaveEntityAsync<T>(UploadInfo<T> info, string fileFieldName, string fileGroupName) where T : EntityBase, new();

    /// <summary>
    /// 保存实体。
    /// </summary>
    /// <param name="info">上传信息</param>
    /// <returns>保存结果</returns>
    Task<Result> SaveEntityAsync<T>(UploadInfo<T> info) where T : EntityBase, new();
}
