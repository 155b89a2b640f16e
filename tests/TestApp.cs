using Bunit;
using Microsoft.Extensions.Configuration;
using Web;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Starts the program's own composition (AppStart) on a new temporary SQLite file.
/// </summary>
public sealed class TestApp : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "renvano-tests", Guid.NewGuid().ToString("N"));

    public IServiceProvider Services { get; private set; }
    public IConfiguration Configuration { get; private set; }

    public static async Task<TestApp> CreateAsync()
    {
        var app = new TestApp();
        Directory.CreateDirectory(app.root);
        app.Configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .Build();
        var services = new ServiceCollection();
        AppStart.AddApp(services, app.Configuration, app.root);
        app.Services = services.BuildServiceProvider();
        await AppStart.InstallAsync(app.Configuration);
        return app;
    }

    /// <summary>
    /// A bUnit context whose services are the program's own, with AntDesign's script calls answered
    /// loosely; a text area's size calls get an empty answer.
    /// </summary>
    public Bunit.BunitContext CreateBunit()
    {
        var ctx = new Bunit.BunitContext();
        ctx.JSInterop.Mode = Bunit.JSRuntimeMode.Loose;
        ctx.JSInterop.Setup<AntDesign.Internal.TextAreaInfo>(_ => true).SetResult(new());
        AppStart.AddApp(ctx.Services, Configuration, root);
        return ctx;
    }

    /// <summary>
    /// Resolves a service in a new scope, as the signed-in admin.
    /// </summary>
    public T Get<T>() => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(root, true); } catch (IOException) { }
    }
}
