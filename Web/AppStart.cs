using Finance;
using RenvaNo;
using RenvaNo.Components;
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
        Config.App.Id = RenvaNoApp.AppId;
        Config.App.Name = RenvaNoApp.AppName;
        Config.App.IsTopMenu = true;
        Config.App.UploadPath = Path.Combine(contentRoot, configuration["UploadPath"] ?? "App_Data/UploadFiles");

        services.AddFinance();
        services.AddRenvaNo();
        RenvaNoApp.ConfigUI();
        services.AddKnown();
        KRoutes.DefaultLayout = typeof(AppLayout);
    }

    /// <summary>
    /// Creates the tables; on first start adds the company and admin named in the settings and
    /// seeds the modules; on every start runs the migrations.
    /// </summary>
    public static async Task InstallAsync(IConfiguration configuration)
    {
        var info = configuration.GetSection("Install").Get<InstallInfo>() ?? new InstallInfo();
        await KnownExtension.InstallAsync(info, FinanceApp.OnInstall, RenvaNoApp.OnInstallFormDefs);
        await AppMigrate.UpdateVersionAsync(new Database(SignIn.GetUser()));
    }
}

/// <summary>
/// The program's layout: RenvaNo's MenuLoadFix, which renders the framework layout around the page.
/// </summary>
public class AppLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MenuLoadFix>(0);
        builder.AddComponentParameter(1, nameof(MenuLoadFix.BodyContent), Body);
        builder.CloseComponent();
    }
}
