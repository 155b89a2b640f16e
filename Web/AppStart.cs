using Finance;
using Known.Components;
using Known.Data;
using Known.Models;

namespace Web;

/// <summary>
/// The program's composition: settings, modules, framework services, install and the web app's
/// pipeline. Program.cs and the tests both start the program through it.
/// </summary>
public static class AppStart
{
    /// <summary>
    /// Builds the web app, installs on first start and maps its components.
    /// </summary>
    public static async Task<WebApplication> CreateAsync(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseStaticWebAssets();
        AddApp(builder.Services, builder.Configuration, builder.Environment.ContentRootPath);
        builder.Services.AddRazorComponents().AddInteractiveServerComponents();

        var app = builder.Build();
        await InstallAsync(builder.Configuration);
        app.UseStaticFiles();
        app.UseAntiforgery();
        app.MapStaticAssets();
        app.MapRazorComponents<KApp<KRoutes>>()
           .AddInteractiveServerRenderMode()
           .AddAdditionalAssemblies([.. Config.Assemblies]);
        app.MapKnownApi();
        return app;
    }

    /// <summary>
    /// Points the framework at the SQLite file and upload folder, registers the modules and the
    /// framework services.
    /// </summary>
    public static void AddApp(IServiceCollection services, IConfiguration configuration, string contentRoot)
    {
        var dbPath = Path.Combine(contentRoot, configuration["Database"] ?? "App_Data/app.db");
        Directory.CreateDirectory(Path.GetDirectoryName(dbPath));
        Database.ConnectionString = $"Data Source={dbPath}";
        Config.App.Id = FinanceApp.AppId;
        Config.App.Name = FinanceApp.AppName;
        Config.App.IsTopMenu = true;
        Config.App.UploadPath = Path.Combine(contentRoot, configuration["UploadPath"] ?? "App_Data/UploadFiles");

        services.AddFinance();
        services.AddKnown();
    }

    /// <summary>
    /// Creates the tables; on first start adds the company and admin named in the settings and
    /// seeds the modules.
    /// </summary>
    public static Task<bool> InstallAsync(IConfiguration configuration)
    {
        var info = configuration.GetSection("Install").Get<InstallInfo>() ?? new InstallInfo();
        return KnownExtension.InstallAsync(info, FinanceApp.OnInstall);
    }
}
