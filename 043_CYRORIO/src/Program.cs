/*
 * Builds and runs the agent's generic host with Windows service integration. It layers registry
 * values and CYRORIO_-prefixed environment variables over the default configuration, then binds
 * and validates the Agent options section. It registers singletons built from those options.
 * Data-directory paths, the spool size and the broker pipe name are read from the resolved options
 * when each singleton is first resolved. Hosted services start when the host runs, and the
 * user-issue pipe is added only on Windows.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Cyrorio.Agent.Collectors;
using Cyrorio.Agent.Configuration;
using Cyrorio.Agent.Infrastructure;
using Cyrorio.Agent.Jobs;
using Cyrorio.Agent.Services;
using Cyrorio.Broker;
using Cyrorio.Security;

await RunAsync(args);

static async Task RunAsync(string[] args)
{
    var builder = Host.CreateApplicationBuilder(args);
    // Sources added later win, so CYRORIO_ environment variables override registry values, and both
    // override the default appsettings files. The prefix is stripped and "__" maps to ":", so
    // CYRORIO_Agent__X binds Agent:X.
    builder.Configuration
        .AddInMemoryCollection(WindowsAgentRegistryConfiguration.Load())
        .AddEnvironmentVariables("CYRORIO_");
    // ValidateOnStart checks the data annotations and the hour rule when the host starts, so bad
    // settings stop startup; for example, start 22 and end 6 fails because 6 is not greater than
    // 22.
    builder.Services
        .AddWindowsService(static service => service.ServiceName = "KeystoneCyrorioAgent")
        .AddOptions<AgentOptions>()
        .Bind(builder.Configuration.GetSection("Agent"))
        .ValidateDataAnnotations()
        .Validate(
            static options => options.PatchWindowEndHour > options.PatchWindowStartHour,
            "PatchWindowEndHour must be greater than PatchWindowStartHour.")
        .ValidateOnStart();

    builder.Services.AddSingleton(TimeProvider.System);
    builder.Services.AddSingleton(services =>
    {
        var options = services.GetRequiredService<Microsoft.Extensions.Options.IOptions<AgentOptions>>().Value;
        return new AgentIdentityStore(options.ResolvedDataDirectory);
    });
    builder.Services.AddSingleton(services =>
    {
        var options = services.GetRequiredService<Microsoft.Extensions.Options.IOptions<AgentOptions>>().Value;
        // Megabytes are converted to bytes in long arithmetic, so 50 becomes 52,428,800 without
        // int overflow.
        return new BoundedJsonlSpool(
            Path.Combine(options.ResolvedDataDirectory, "offline-spool.jsonl"),
            options.OfflineSpoolMaxMegabytes * 1024L * 1024L);
    });
    builder.Services.AddSingleton(services =>
    {
        var options = services.GetRequiredService<Microsoft.Extensions.Options.IOptions<AgentOptions>>().Value;
        // The journal gets fixed limits of 1000 and 8 MiB (8,388,608 bytes), which are not taken
        // from options.
        return new CommandCompletionJournal(
            Path.Combine(options.ResolvedDataDirectory, "command-completions.jsonl"),
            1000,
            8L * 1024L * 1024L);
    });
    builder.Services.AddSingleton<ISystemMetricsCollector, SystemMetricsCollector>();
    builder.Services.AddSingleton<IInventoryCollector, InventoryCollector>();
    builder.Services.AddSingleton<IAgentCommandExecutor, AgentCommandExecutor>();
    builder.Services.AddSingleton(services =>
    {
        var options = services.GetRequiredService<Microsoft.Extensions.Options.IOptions<AgentOptions>>().Value;
        return new BrokerClient(options.PrivilegedBrokerPipeName);
    });
    builder.Services.AddSingleton<IAgentApiClient, AgentApiClient>();
    // The issue pipe is registered only on Windows; the worker below is registered on every
    // platform.
    if (OperatingSystem.IsWindows())
    {
        builder.Services.AddHostedService<UserIssuePipe>();
    }
    builder.Services.AddHostedService<Cyrorio.Agent.Services.AgentWorker>();

    var host = builder.Build();
    await host.RunAsync();
}
