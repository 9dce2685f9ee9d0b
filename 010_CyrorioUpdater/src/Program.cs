using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Cyrorio.Updater.Application;
using Cyrorio.Updater.Configuration;
using Cyrorio.Updater.Infrastructure;
using Cyrorio.Updater.Security;

namespace Cyrorio.Updater;

/// <summary>
/// Generic-host start: binds the "Updater" section (appsettings.json, Updater__* variables,
/// --Updater:Name=value) and checks for an update every CheckIntervalMinutes, or once with RunOnce.
/// </summary>
public static class Program
{
    public static Task Main(string[] args) => CreateHost(args).RunAsync();

    public static IHost CreateHost(string[] args)
    {
        var builder = Host.CreateApplicationBuilder(args);
        builder.Services.AddWindowsService();
        builder.Services.Configure<UpdaterOptions>(builder.Configuration.GetSection("Updater"));
        builder.Services.AddSingleton(TimeProvider.System);
        builder.Services.AddSingleton<SignedManifestVerifier>();
        builder.Services.AddSingleton<UpdateHttpClient>();
        builder.Services.AddSingleton<ZipPackageStager>();
        builder.Services.AddSingleton<IUpdateApplicator, WindowsUpdateApplicator>();
        builder.Services.AddSingleton(services =>
        {
            var options = services.GetRequiredService<IOptions<UpdaterOptions>>();
            var data = options.Value.ResolvedDataDirectory;
            return new UpdateCoordinator(
                options,
                services.GetRequiredService<TimeProvider>(),
                services.GetRequiredService<SignedManifestVerifier>(),
                services.GetRequiredService<UpdateHttpClient>(),
                services.GetRequiredService<ZipPackageStager>(),
                new VersionStateStore(Path.Combine(data, "highest-accepted")),
                new VersionStateStore(Path.Combine(data, "kill-switch")),
                new VersionStateStore(Path.Combine(data, "installed-version")),
                new PendingUpdateStore(Path.Combine(data, "pending-update.json")),
                services.GetRequiredService<IUpdateApplicator>(),
                services.GetRequiredService<ILogger<UpdateCoordinator>>());
        });
        builder.Services.AddHostedService<UpdateCheckService>();
        return builder.Build();
    }
}

internal sealed class UpdateCheckService(
    UpdateCoordinator coordinator, IOptions<UpdaterOptions> options, IHostApplicationLifetime lifetime, ILogger<UpdateCheckService> logger) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await coordinator.CheckOnceAsync(stoppingToken);
            }
            catch (Exception exception) when (!stoppingToken.IsCancellationRequested)
            {
                logger.LogError(exception, "Update check failed");
                Environment.ExitCode = 1;
            }

            if (options.Value.RunOnce)
            {
                lifetime.StopApplication();
                return;
            }

            await Task.Delay(TimeSpan.FromMinutes(options.Value.CheckIntervalMinutes), stoppingToken);
        }
    }
}
