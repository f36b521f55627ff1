/*
 * Runs a hosted background loop that removes expired sessions at a fixed interval. Each cycle
 * waits first, then opens a new DI scope to resolve the scoped ISessionService, so every run gets
 * its own service instance. Any failure is logged and the loop continues.
 */
using AuthenticationWebAPI.Service.Interface;
using APIUtils.Settings;
using Microsoft.Extensions.Hosting;

namespace AuthenticationWebAPI.Service;

public class SessionCleanupBackgroundService : BackgroundService
{
    private IServiceProvider serviceProvider;
    private const int intervalMinutesDefault = 5;
    private readonly int intervalMinutes;

    public SessionCleanupBackgroundService(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
        // Read once at construction; values of zero or less are replaced by the 5-minute default
        // in ExecuteAsync.
        this.intervalMinutes = AppSettings.GetInt("SessionManagement", "CleanupIntervalMinutes");
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // For example, a setting of 0 or -3 yields 5 minutes, and 10 yields 10.
        var interval = TimeSpan.FromMinutes(intervalMinutes > 0 ? intervalMinutes : intervalMinutesDefault);

        while (!stoppingToken.IsCancellationRequested)
        {
            // Waiting comes before the first cleanup, so nothing runs at startup. Cancellation
            // during the wait throws outside the try block, which ends the loop.
            await Task.Delay(interval, stoppingToken);

            try
            {
                // A hosted service lives for the whole run, so the scoped session service and its
                // dependencies must come from a scope that is disposed after each run.
                using var scope = serviceProvider.CreateScope();
                var sessionService = scope.ServiceProvider.GetRequiredService<ISessionService>();

                await sessionService.KillExpiredSessions();
            }
            catch (Exception e)
            {
                // Uma falha (como a base fora do ar) não encerra a limpeza: ela volta a rodar no próximo intervalo
                serviceProvider.GetRequiredService<ILogger<SessionCleanupBackgroundService>>().LogError(e, "Falha na limpeza de sessões expiradas");
            }
        }
    }
}
