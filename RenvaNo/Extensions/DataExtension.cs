/*
 * Looks up the largest form number in the table named after entity type T, filtered to the current
 * user's company and to numbers that start with the prefix. If nothing is found, it uses the
 * prefix followed by `length` zeros as the seed. The result is then passed to Utils.GetMaxFormNo.
 */
using RenvaNo.Entities;
using Known;
using Known.Data;

namespace RenvaNo.Extensions;

static class DataExtension
{
    /// <summary>
    /// 获取业务表最大表单号.
    /// </summary>
    /// <typeparam name="T">表实体类型.</typeparam>
    /// <param name="db">数据库.</param>
    /// <param name="field">表单号字段.</param>
    /// <param name="prefix">表单号前缀.</param>
    /// <param name="length">表单号数字序列长度.</param>
    private static async Task<string> GetMaxFormNoAsync<T>(this Database db, string field, string prefix, int length)
    {
        // The table name is the entity's class name, so T must map to a table of the same name.
        var table = typeof(T).Name;
        var cmdText = $"select max({field}) from {table} where CompNo=@CompNo and {field} like @Prefix";
        var maxNo = await db.ScalarAsync<string>(cmdText, new { db.User.CompNo, Prefix = prefix + "%" });
        // This also covers a stored value equal to the bare prefix. For example, prefix "FY" with
        // length 4 becomes "FY0000".
        if (string.IsNullOrWhiteSpace(maxNo) || maxNo == prefix)
            maxNo = prefix + new string('0', length);

        return Utils.GetMaxFormNo(prefix, maxNo);
    }
}
