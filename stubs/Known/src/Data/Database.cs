// Stand-in for the Known framework: the database access class, over SQLite (Microsoft.Data.Sqlite).
// Table name = entity class name, column name = property name; bool is stored as 'True'/'False'
// and DateTime as 'yyyy-MM-dd HH:mm:ss' text. Expression queries are evaluated in memory over the
// table's rows; criteria queries and raw SQL go to SQLite with parameters.
using System.Collections;
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using Known.Entities;
using Microsoft.Data.Sqlite;

namespace Known.Data;

/// <summary>
/// 数据库访问类。
/// </summary>
public partial class Database : IDisposable
{
    private SqliteConnection connection;
    private SqliteTransaction transaction;

    public Database() { }
    public Database(UserInfo user) => User = user;

    /// <summary>
    /// SQLite数据库连接字符串。
    /// </summary>
    public static string ConnectionString { get; set; }

    /// <summary>
    /// 当前操作用户。
    /// </summary>
    public UserInfo User { get; set; }

    /// <summary>
    /// 创建数据库访问实例。
    /// </summary>
    public static Database Create() => new();

    #region Entity
    public async Task<T> QueryAsync<T>(Expression<Func<T, bool>> expression) where T : class, new()
    {
        var list = await QueryListAsync(expression);
        return list.FirstOrDefault();
    }

    public Task<List<T>> QueryListAsync<T>() where T : class, new() => QueryListAsync<T>((Expression<Func<T, bool>>)null);

    public async Task<List<T>> QueryListAsync<T>(Expression<Func<T, bool>> expression) where T : class, new()
    {
        var list = await QueryListAsync<T>($"select * from {FormatName(typeof(T).Name)}");
        return expression == null ? list : list.Where(expression.Compile()).ToList();
    }

    public async Task<int> CountAsync<T>(Expression<Func<T, bool>> expression = null) where T : class, new()
    {
        var list = await QueryListAsync(expression);
        return list.Count;
    }

    public Task<T> QueryByIdAsync<T>(string id) where T : class, new()
    {
        if (string.IsNullOrEmpty(id))
            return Task.FromResult<T>(null);
        return QueryAsync<T>($"select * from {FormatName(typeof(T).Name)} where Id=@id", new { id });
    }

    public Task<PagingResult<T>> QueryPageAsync<T>(PagingCriteria criteria) where T : class, new()
        => QueryPageAsync<T>($"select * from {FormatName(typeof(T).Name)}", criteria);

    public async Task InsertAsync<T>(T entity) where T : class
    {
        if (entity is EntityBase model)
            FillDefaults(model);
        var columns = GetColumns(entity.GetType());
        var names = string.Join(",", columns.Select(c => FormatName(c.Name)));
        var values = string.Join(",", columns.Select(c => "@" + c.Name));
        var sql = $"insert into {FormatName(entity.GetType().Name)}({names}) values({values})";
        await ExecuteAsync(sql, columns.ToDictionary(c => c.Name, c => c.GetValue(entity)));
        if (entity is EntityBase saved)
            saved.IsNew = false;
    }

    public async Task SaveAsync<T>(T entity) where T : EntityBase
    {
        var exists = await ScalarAsync<int>($"select count(*) from {FormatName(entity.GetType().Name)} where Id=@Id", new { entity.Id });
        if (exists == 0)
        {
            await InsertAsync(entity);
            return;
        }

        var columns = GetColumns(entity.GetType()).Where(c => c.Name != nameof(EntityBase.Id)).ToList();
        var sets = string.Join(",", columns.Select(c => $"{FormatName(c.Name)}=@{c.Name}"));
        var param = columns.ToDictionary(c => c.Name, c => c.GetValue(entity));
        param[nameof(EntityBase.Id)] = entity.Id;
        await ExecuteAsync($"update {FormatName(entity.GetType().Name)} set {sets} where Id=@Id", param);
        entity.IsNew = false;
    }

    public Task<int> DeleteAsync<T>(string id) where T : class
        => ExecuteAsync($"delete from {FormatName(typeof(T).Name)} where Id=@id", new { id });

    public Task<int> DeleteAsync<T>(T entity) where T : EntityBase
        => ExecuteAsync($"delete from {FormatName(entity.GetType().Name)} where Id=@Id", new { entity.Id });

    /// <summary>
    /// 删除满足条件的实体，返回删除的行数。
    /// </summary>
    public async Task<int> DeleteAsync<T>(Expression<Func<T, bool>> expression) where T : EntityBase, new()
    {
        var count = 0;
        foreach (var item in await QueryListAsync(expression))
            count += await DeleteAsync<T>(item.Id);
        return count;
    }

    /// <summary>
    /// 创建查询构建器。
    /// </summary>
    public QueryBuilder<T> Query<T>() where T : class, new() => new(this);

    /// <summary>
    /// 在打开的数据库上执行操作。
    /// </summary>
    public Task QueryActionAsync(Func<Database, Task> action) => action(this);

    public void Dispose() { }

    private void FillDefaults(EntityBase model)
    {
        model.CreateBy ??= User?.UserName;
        if (model.CreateTime == default)
            model.CreateTime = DateTime.Now;
        model.AppId ??= Config.App.Id;
        model.CompNo ??= User?.CompNo;
    }
    #endregion

    #region SQL
    public async Task<List<T>> QueryListAsync<T>(string sql, object param = null) where T : class, new()
    {
        var rows = await QueryRowsAsync(sql, param);
        return rows.Select(Map<T>).ToList();
    }

    public async Task<T> QueryAsync<T>(string sql, object param = null) where T : class, new()
    {
        var list = await QueryListAsync<T>(sql, param);
        return list.FirstOrDefault();
    }

    public async Task<T> ScalarAsync<T>(string sql, object param = null)
    {
        var value = await RunAsync(sql, param, cmd => cmd.ExecuteScalarAsync());
        return Utils.ConvertTo<T>(value);
    }

    public Task<int> ExecuteAsync(string sql, object param = null)
        => RunAsync(sql, param, cmd => cmd.ExecuteNonQueryAsync());

    /// <summary>
    /// 分页查询SQL语句，查询条件中与结果栏位同名的值作为过滤条件，并绑定到同名参数。
    /// </summary>
    public async Task<PagingResult<T>> QueryPageAsync<T>(string sql, PagingCriteria criteria) where T : class, new()
    {
        criteria ??= new PagingCriteria();
        var param = new Dictionary<string, object>();
        foreach (var item in criteria.Query ?? [])
        {
            if (!string.IsNullOrEmpty(item.Id))
                param[item.Id] = item.Value;
        }

        var columns = await GetColumnNamesAsync(sql, param);
        var wheres = new List<string>();
        var index = 0;
        foreach (var item in criteria.Query ?? [])
        {
            var column = columns.FirstOrDefault(c => c.Equals(item.Id, StringComparison.OrdinalIgnoreCase));
            if (column == null || string.IsNullOrEmpty(item.Value) || item.Value == "All")
                continue;
            var name = "q" + index++;
            if (item.Type == "Equal" || !IsTextColumn<T>(column))
            {
                wheres.Add($"{FormatName(column)}=@{name}");
                param[name] = ToQueryValue<T>(column, item.Value);
            }
            else
            {
                wheres.Add($"{FormatName(column)} like @{name}");
                param[name] = $"%{item.Value}%";
            }
        }

        var from = $"select * from ({sql}) t";
        if (wheres.Count > 0)
            from += " where " + string.Join(" and ", wheres);
        var total = await ScalarAsync<int>($"select count(*) from ({from}) c", param);

        var orders = (criteria.OrderBys ?? []).Select(o => o.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Where(o => o.Length > 0 && columns.Contains(o[0], StringComparer.OrdinalIgnoreCase))
            .Select(o => FormatName(o[0]) + (o.Length > 1 && o[1].Equals("desc", StringComparison.OrdinalIgnoreCase) ? " desc" : ""))
            .ToList();
        var pageSql = from + (orders.Count > 0 ? " order by " + string.Join(",", orders) : "");
        if (criteria.PageSize > 0)
        {
            pageSql += " limit @PageSize offset @PageOffset";
            param["PageSize"] = criteria.PageSize;
            param["PageOffset"] = Math.Max(0, criteria.PageIndex - 1) * criteria.PageSize;
        }
        var rows = await QueryRowsAsync(pageSql, param);
        return new PagingResult<T>(total, rows.Select(Map<T>).ToList());
    }

    /// <summary>
    /// 格式化表名或栏位名。
    /// </summary>
    public string FormatName(string name) => $"[{name}]";
    #endregion

    #region Transaction
    /// <summary>
    /// 在事务中执行操作，成功返回“{name}成功”，失败回滚并返回错误信息。
    /// </summary>
    public async Task<Result> TransactionAsync(string name, Func<Database, Task> action, object data = null)
    {
        if (transaction != null)
        {
            await action(this);
            return Result.Success($"{name}成功！", data);
        }

        connection = OpenConnection();
        transaction = connection.BeginTransaction();
        try
        {
            await action(this);
            transaction.Commit();
            return Result.Success($"{name}成功！", data);
        }
        catch (Exception ex)
        {
            transaction.Rollback();
            return Result.Error(ex.Message);
        }
        finally
        {
            transaction.Dispose();
            transaction = null;
            connection.Dispose();
            connection = null;
        }
    }
    #endregion

    #region Files
    /// <summary>
    /// 保存附件文件并添加附件记录，setKey 接收业务数据ID。
    /// </summary>
    public async Task AddFilesAsync(List<AttachFile> files, string bizId, Action<string> setKey)
    {
        if (files == null || files.Count == 0)
            return;
        foreach (var item in files)
        {
            await item.SaveAsync();
            await InsertAsync(new SysFile
            {
                Category1 = item.Category1,
                Name = item.File.Name,
                Path = item.FilePath,
                Size = item.File.Size,
                BizId = bizId
            });
        }
        setKey?.Invoke(bizId);
    }

    /// <summary>
    /// 删除业务数据的附件记录，并把附件文件路径加入 oldFiles 以便随后删除文件。
    /// </summary>
    public async Task DeleteFilesAsync(string bizId, List<string> oldFiles)
    {
        var files = await QueryListAsync<SysFile>(f => f.BizId == bizId);
        foreach (var item in files)
        {
            oldFiles?.Add(item.Path);
            await DeleteAsync<SysFile>(item.Id);
        }
    }
    #endregion

    #region Helpers
    internal static SqliteConnection OpenConnection()
    {
        var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        return conn;
    }

    private async Task<TResult> RunAsync<TResult>(string sql, object param, Func<SqliteCommand, Task<TResult>> func)
    {
        var conn = connection ?? OpenConnection();
        try
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = transaction;
            foreach (var item in ToParameters(param))
            {
                if (sql.Contains("@" + item.Key, StringComparison.OrdinalIgnoreCase))
                    cmd.Parameters.AddWithValue("@" + item.Key, ToDbValue(item.Value));
            }
            return await func(cmd);
        }
        finally
        {
            if (connection == null)
                conn.Dispose();
        }
    }

    internal Task<List<Dictionary<string, object>>> QueryRowsAsync(string sql, object param = null)
    {
        return RunAsync(sql, param, async cmd =>
        {
            var rows = new List<Dictionary<string, object>>();
            using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reader.FieldCount; i++)
                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                rows.Add(row);
            }
            return rows;
        });
    }

    private Task<List<string>> GetColumnNamesAsync(string sql, Dictionary<string, object> param)
    {
        return RunAsync($"select * from ({sql}) t limit 0", param, async cmd =>
        {
            using var reader = await cmd.ExecuteReaderAsync();
            return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
        });
    }

    private static bool IsTextColumn<T>(string column)
    {
        var property = typeof(T).GetProperty(column, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        return property == null || property.PropertyType == typeof(string);
    }

    private static object ToQueryValue<T>(string column, string value)
    {
        var property = typeof(T).GetProperty(column, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        return property == null ? value : Utils.ConvertType(property.PropertyType, value) ?? value;
    }

    private static IEnumerable<KeyValuePair<string, object>> ToParameters(object param)
    {
        if (param == null)
            return [];
        if (param is IDictionary<string, object> dict)
            return dict;
        return param.GetType().GetProperties().Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(param)));
    }

    internal static object ToDbValue(object value)
    {
        return value switch
        {
            null => DBNull.Value,
            bool b => b ? "True" : "False",
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss"),
            Enum e => Convert.ToInt32(e),
            _ => value
        };
    }

    internal static T Map<T>(Dictionary<string, object> row) where T : class, new()
    {
        if (typeof(T) == typeof(Dictionary<string, object>))
            return row as T;
        var item = new T();
        foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!property.CanWrite || !row.TryGetValue(property.Name, out var value))
                continue;
            var converted = Utils.ConvertType(property.PropertyType, value);
            if (converted != null || !property.PropertyType.IsValueType || Nullable.GetUnderlyingType(property.PropertyType) != null)
                property.SetValue(item, converted);
        }
        if (item is EntityBase entity)
            entity.IsNew = false;
        return item;
    }

    /// <summary>
    /// 取得实体映射到数据库的属性：可读写的简单类型属性。
    /// </summary>
    internal static List<PropertyInfo> GetColumns(Type type)
    {
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                   .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType)
                            && p.GetCustomAttribute<NotMappedAttribute>() == null)
                   .ToList();
    }

    internal static bool IsSimple(Type type)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;
        return target.IsPrimitive || target.IsEnum || target == typeof(string) || target == typeof(decimal) || target == typeof(DateTime);
    }

    internal static string GetDbType(Type type)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (target.IsEnum || target == typeof(int) || target == typeof(long) || target == typeof(short))
            return "INTEGER";
        if (target == typeof(decimal) || target == typeof(double) || target == typeof(float))
            return "NUMERIC";
        return "TEXT";
    }
    #endregion

    #region Schema
    /// <summary>
    /// 创建实体表，已存在时补充缺少的栏位。
    /// </summary>
    public async Task CreateTableAsync(Type type)
    {
        var columns = GetColumns(type);
        var table = FormatName(type.Name);
        var defs = columns.Select(c => $"{FormatName(c.Name)} {GetDbType(c.PropertyType)}{(c.Name == nameof(EntityBase.Id) ? " PRIMARY KEY" : "")}");
        await ExecuteAsync($"create table if not exists {table}({string.Join(",", defs)})");
        var rows = await QueryRowsAsync($"pragma table_info({table})");
        var exists = rows.Select(r => r["name"]?.ToString()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var column in columns.Where(c => !exists.Contains(c.Name)))
            await ExecuteAsync($"alter table {table} add column {FormatName(column.Name)} {GetDbType(column.PropertyType)}");
    }

    public Task CreateTableAsync<T>() => CreateTableAsync(typeof(T));

    /// <summary>
    /// 为实体表补充栏位，已存在时不做任何事。
    /// </summary>
    public Task AddTableFieldAsync<T>(Expression<Func<T, object>> selector) => CreateTableAsync(typeof(T));

    /// <summary>
    /// 按版本键执行升级：库中记录的时间早于 time 时执行 action 并记录 time。
    /// </summary>
    public async Task UpdateVersionAsync(string key, DateTime time, Func<Database, Task> action)
    {
        await CreateTableAsync<SysConfig>();
        var config = await QueryAsync<SysConfig>(c => c.ConfigKey == key);
        if (config != null && DateTime.TryParse(config.ConfigValue, out var last) && last >= time)
            return;
        await action(this);
        config ??= new SysConfig { ConfigKey = key };
        config.ConfigValue = time.ToString("yyyy-MM-dd HH:mm:ss");
        await SaveAsync(config);
    }

    /// <summary>
    /// 取得所有已注册程序集中的实体类型。
    /// </summary>
    public static List<Type> GetEntityTypes()
    {
        return Config.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsSubclassOf(typeof(EntityBase))).ToList();
    }
    #endregion
}

/// <summary>
/// 查询构建器，条件和排序在内存中对表的行求值。
/// </summary>
public class QueryBuilder<T>(Database db) where T : class, new()
{
    private readonly List<Expression<Func<T, bool>>> wheres = [];
    private readonly List<(Func<T, object> Key, bool Desc)> orders = [];

    public QueryBuilder<T> Where(Expression<Func<T, bool>> expression) { wheres.Add(expression); return this; }
    public QueryBuilder<T> OrderBy<TKey>(Expression<Func<T, TKey>> selector) { var f = selector.Compile(); orders.Add((x => f(x), false)); return this; }
    public QueryBuilder<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> selector) { var f = selector.Compile(); orders.Add((x => f(x), true)); return this; }

    public async Task<T> FirstAsync() => (await ToListAsync()).FirstOrDefault();

    public async Task<List<T>> ToListAsync()
    {
        IEnumerable<T> list = await db.QueryListAsync<T>();
        foreach (var where in wheres)
            list = list.Where(where.Compile());
        IOrderedEnumerable<T> sorted = null;
        foreach (var (key, desc) in orders)
        {
            sorted = sorted == null
                ? (desc ? list.OrderByDescending(key) : list.OrderBy(key))
                : (desc ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
        }
        return (sorted ?? list).ToList();
    }
}
