/*
 * Customizes ApplicationSetupBase for this API through overrides. It registers the
 * AuthenticationDbContext and the user and session repositories, each as a general interface plus
 * ODBC and SQL Server/Oracle variants. It also registers the login-validation, token, session and
 * migration services and the request-logging middleware. The session cleanup hosted service is
 * added only when session management is enabled in settings.
 */
using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Migrations;
using APIUtils.Setup;
using AuthenticationWebAPI.Logging;
using AuthenticationWebAPI.Migrations;
using AuthenticationWebAPI.Repository;
using AuthenticationWebAPI.Repository.Interface;
using AuthenticationWebAPI.Repository.Odbc;
using AuthenticationWebAPI.Repository.Odbc.Interface;
using AuthenticationWebAPI.Repository.SqlServerOracle;
using AuthenticationWebAPI.Repository.SqlServerOracle.Interface;
using AuthenticationWebAPI.Service;
using AuthenticationWebAPI.Service.Interface;
using APIUtils.Settings;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace AuthenticationWebAPI.Setup;

public class ApplicationSetup : ApplicationSetupBase
{
    public ApplicationSetup(string[] args, string apiName, string apiVersion, string apiDescription)
        : base(args, apiName, apiVersion, apiDescription, null)
    {
    }

    protected override void RegisterDatabaseContext(IServiceCollection services)
    {
        // DefineConnectionString is passed as the options callback. The scoped lifetime gives one
        // context per request or per cleanup scope.
        services.AddDbContext<AuthenticationDbContext>(DefineConnectionString, ServiceLifetime.Scoped);
    }

    protected override void RegisterInjectedServices(IServiceCollection services)
    {
        // Every registration here is scoped. They can therefore share the scoped DbContext, and
        // code outside a request, such as the cleanup service, must create a scope to resolve
        // them.
        services.AddScoped<IUserRepository, UserRepository>();
        services.AddScoped<IUserOdbcRepository, UserOdbcRepository>();
        services.AddScoped<IUserSqlServerOracleRepository, UserSqlServerOracleRepository>();
        services.AddScoped<ISessionRepository, SessionRepository>();
        services.AddScoped<ISessionOdbcRepository, SessionOdbcRepository>();
        services.AddScoped<ISessionSqlServerOracleRepository, SessionSqlServerOracleRepository>();
        services.AddScoped<IVerificaConexaoService, VerificaConexaoService>();
        services.AddScoped<ILoginValidatorService, LoginValidatorService>();
        services.AddScoped<ITokenService, TokenService>();
        services.AddScoped<ISessionService, SessionService>();
        services.AddScoped<IMigrationApi, MigrationApiAuthentication>();

        // The setting is checked once during registration, so changing it takes effect only after
        // a restart.
        if (AppSettings.GetBool("SessionManagement", "Enabled"))
            services.AddHostedService<SessionCleanupBackgroundService>();
    }

    protected override void AddCustomMiddleware(WebApplication app)
    {
        app.UseMiddleware<RequestLoggerMiddleware>();
    }

    /// <summary>
    /// Left empty, so no extra MVC filters are added.
    /// </summary>
    protected override void AddCustomFilters(Microsoft.AspNetCore.Mvc.MvcOptions options)
    {
    }
}
