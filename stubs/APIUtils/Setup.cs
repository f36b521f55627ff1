// Stand-in for APIUtils, the maker's shared library: the base that builds and starts a Web API.
// SQL Server and Oracle can't run here: PostgreSQL stands in for both, so DefineConnectionString
// puts the EF context on Npgsql with the connection string ConnectionStrings:Smart.
using System.Text;
using APIUtils.Database.Smart.Repository;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Database.Smart.Repository.Odbc;
using APIUtils.Migrations;
using APIUtils.Settings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace APIUtils.Setup;

public abstract class ApplicationSetupBase(
    string[] args, string apiName, string apiVersion, string apiDescription, Action<WebApplicationBuilder>? configureBuilder)
{
    protected abstract void RegisterDatabaseContext(IServiceCollection services);
    protected abstract void RegisterInjectedServices(IServiceCollection services);
    protected abstract void AddCustomMiddleware(WebApplication app);
    protected abstract void AddCustomFilters(MvcOptions options);

    protected void DefineConnectionString(DbContextOptionsBuilder options)
        => options.UseNpgsql(AppSettings.GetString("ConnectionStrings", "Smart"));

    public WebApplication ConfigureAndBuildApplication()
    {
        // The passwords' hashes are computed on their Windows-1252 bytes
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        var builder = WebApplication.CreateBuilder(args);
        configureBuilder?.Invoke(builder);

        var services = builder.Services;
        services.AddControllers(options =>
        {
            options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
            AddCustomFilters(options);
        });
        services.AddHttpContextAccessor();
        services.AddOpenApi(apiVersion, options => options.AddDocumentTransformer((document, _, _) =>
        {
            document.Info.Title = apiName;
            document.Info.Version = apiVersion;
            document.Info.Description = apiDescription;
            return Task.CompletedTask;
        }));
        RegisterDatabaseContext(services);
        services.AddScoped<TransactionContextOdbc>();
        services.AddScoped<IIniService, IniService>();
        services.AddScoped<ILoginRepository, LoginRepository>();
        services.AddScoped<ICntRepository, CntRepository>();
        services.AddScoped<ICfgRepository, CfgRepository>();
        RegisterInjectedServices(services);

        var app = builder.Build();
        AddCustomMiddleware(app);
        app.MapControllers();
        app.MapOpenApi();

        RunMigrationApi(app).GetAwaiter().GetResult();
        return app;
    }

    private static async Task RunMigrationApi(WebApplication app)
    {
        using var scope = app.Services.CreateScope();
        var migration = scope.ServiceProvider.GetService<IMigrationApi>();
        if (migration == null)
            return;

        migration.SetScope(scope);
        var version = migration.GetVersion();
        app.Logger.LogInformation("Migração da API {Api} na versão {Version}", migration.GetApi(), version);
        try
        {
            await migration.InserirLog(version);
        }
        catch (Exception e)
        {
            await migration.InserirLogErro(version, nameof(migration.InserirLog), e.Message);
            await migration.InserirEmailErro(e.Message);
        }
    }
}
