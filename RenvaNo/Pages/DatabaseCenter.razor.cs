/*
 * Builds a page with one tab for each concrete class, with a public parameterless constructor,
 * found in the RenvaNo.Entities, RenvaNo.Models or Known.Entities namespaces of the loaded
 * assemblies. Each tab is named after its class. When a tab renders, it calls the generic grid
 * builder through reflection. That builder creates and caches a filterable table with one column
 * per public property and takes its rows from DatabaseTableService. The service is assigned before
 * any tab is added, so the query delegates always find it set.
 */
using System.Data;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RenvaNo.Pages;

[Route("/dalvivik")]
[Menu("DALVIVIK", "数据库中心", "audit", 11)]
public class DatabaseCenter : BaseTabPage
{
    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        service = await CreateServiceAsync<DatabaseTableService>();
        // Types are ordered by simple name, so tabs are added alphabetically.
        foreach (var type in AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a =>
            {
                // Assemblies whose types cannot be loaded contribute nothing, so one failing
                // assembly does not stop the page.
                try
                {
                    return a.GetTypes();
                }
                catch
                {
                    return Array.Empty<Type>();
                }
            })
            .Where(t => t.Namespace != null && (t.Namespace.StartsWith("RenvaNo.Entities") || t.Namespace.StartsWith("RenvaNo.Models") || t.Namespace.StartsWith("Known.Entities")))
            .OrderBy(t => t.Name)
            .ToList())
        {
            AddTableTab(type);
        }
    }
    /// <summary>
    /// Holds one table model per table name, kept as object because each model has a different T.
    /// Two classes with the same simple name share one entry.
    /// </summary>
    private Dictionary<string, object> tables = new Dictionary<string, object>();
    private void BuildTableGrid<T>(RenderTreeBuilder builder, string tableName) where T : class, new()
    {
        TableModel<T>? table = null;
        // On a cache hit of a different TableModel type, the else branch rebuilds the model and
        // overwrites the entry.
        if(!tables.TryGetValue(tableName, out var cached))
        {
            table = new TableModel<T>(this, TableColumnMode.Filter)
            {
                OnQuery = async (criteria) => await service.GetTableAsync<T>(criteria, tableName),
            };
            var type = typeof(T);
            foreach (var property in type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                // Indexers are skipped because Expression.Property cannot read them without
                // arguments.
                if (property.GetIndexParameters().Length == 0)
                {
                    var param = System.Linq.Expressions.Expression.Parameter(type, "x");
                    // Converting to object boxes value-type properties, so every selector fits
                    // Func<T, object?>.
                    var body = System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(param, property), typeof(object));
                    var lambda = System.Linq.Expressions.Expression.Lambda<Func<T, object?>>(body, param);
                    table.AddColumn(lambda).Width(120);
                }
            }
            // Triggers a re-render after a query result arrives.
            table.OnResult = () =>
            {
                StateChanged();
            };
            tables[tableName] = table;
        }
        else
        {
            table = cached as TableModel<T>;
            if (table == null)
            {
                table = new TableModel<T>(this, TableColumnMode.Filter)
                {
                    OnQuery = async (criteria) => await service.GetTableAsync<T>(criteria, tableName),
                };
                var type = typeof(T);
                foreach (var property in type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                {
                    if (property.GetIndexParameters().Length == 0)
                    {
                        var param = System.Linq.Expressions.Expression.Parameter(type, "x");
                        var body = System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(param, property), typeof(object));
                        var lambda = System.Linq.Expressions.Expression.Lambda<Func<T, object?>>(body, param);
                        table.AddColumn(lambda).Width(120);
                    }
                }
                table.OnResult = () =>
                {
                    StateChanged();
                };
                tables[tableName] = table;
            }
        }
        builder.Table(table);
    }
    private void AddTableTab(Type t)
    {
        if (t == null || !t.IsClass || t.IsAbstract)
        {
            return;
        }
        // BuildTableGrid requires new(), so a type without a public parameterless constructor would
        // fail at MakeGenericMethod.
        if (t.GetConstructor(Type.EmptyTypes) == null)
        {
            return;
        }
        var name = t.Name;
        // Looks up the open generic method definition once per type. The instance and non-public
        // flags are needed because the method is private.
        var buildMethod = typeof(DatabaseCenter).GetMethod(nameof(BuildTableGrid), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        if (buildMethod == null)
        {
            return;
        }
        Tab.AddTab(name, builder =>
        {
            // Closes the method over the class on every render and passes the builder and the
            // class name, which is used as the table name.
            buildMethod.MakeGenericMethod(t).Invoke(this, [builder, name]);
        });
    }

    private DatabaseTableService service;
}

public class DatabaseTableService : ServiceBase
{
    public DatabaseTableService(Context context) : base(context) { }

    public async Task<PagingResult<T>> GetTableAsync<T>(PagingCriteria criteria, string tableName) where T : class, new()
    {
        // A null criteria is replaced with a default one before paging.
        criteria ??= new PagingCriteria();
        var db = Database;
        // Selects every column from the table named after the class. QueryPageAsync then applies
        // the paging criteria.
        var sql = $"SELECT * FROM {db.FormatName(tableName)}";
        return await db.QueryPageAsync<T>(sql, criteria);
    }
}
