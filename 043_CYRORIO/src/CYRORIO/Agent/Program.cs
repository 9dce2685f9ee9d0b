using System.Data.Common;
using System.Net;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Common.Models;
using CYRORIO.Agent.Constants;
using CYRORIO.Agent.Feedback.Options;
using CYRORIO.Agent.Feedback.Services;
using CYRORIO.Agent.Options;
using CYRORIO.Agent.Services;
using CYRORIO.Agent.Services.Buffer;
using CYRORIO.Agent.Services.Checkers;
using CYRORIO.Agent.Services.Factory;
using CYRORIO.Agent.Services.GroupTasks;
using CYRORIO.Agent.Services.Settings;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings.Options;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Agent.SIO.Client.Interfaces;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Manager.Services;
using CYRORIO.Utils.Constants;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Serilog;
using Topshelf;

namespace CYRORIO.Agent
{
    /// <summary>The legacy agent's start: configuration (appsettings.json beside the program, the file named by
    /// CYRORIO_AGENT_CONFIG, variables CYRORIO_*), logging, the services, and the Topshelf host of AgentServiceControl.
    /// Verbs: Topshelf's (run by default, install, uninstall, start, stop) and -uninstall / -reinstall (Windows: force
    /// removal of the service, as ServiceRemover runs them).</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var configuration = BuildConfiguration();
            ConfigureLogging(configuration);
            if (args.Contains("-uninstall") || args.Contains("-reinstall"))
            {
                return RemoveService();
            }
            var provider = BuildServices(configuration);
            var proxyConfig = configuration.GetSection("Proxy").Get<ProxyConfig>();
            var pluginFilterName = configuration["PluginFilter"];
            var exitCode = HostFactory.Run(host =>
            {
                host.Service(_ => new AgentServiceControl(provider, proxyConfig, pluginFilterName));
                host.SetServiceName(AgentConstants.GetCyrorioAgentServiceName());
                host.SetDisplayName(AgentConstants.GetCyrorioAgentServiceDisplayName());
                host.SetDescription(AgentConstants.GetCyrorioAgentProductName());
                host.StartAutomatically();
            });
            Log.CloseAndFlush();
            return (int)exitCode;
        }

        public static IConfiguration BuildConfiguration()
        {
            var builder = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true);
            var file = Environment.GetEnvironmentVariable("CYRORIO_AGENT_CONFIG");
            if (!string.IsNullOrEmpty(file))
            {
                builder.AddJsonFile(Path.GetFullPath(file), optional: false);
            }
            var configuration = builder.AddEnvironmentVariables("CYRORIO_").Build();
            if (!string.IsNullOrEmpty(configuration["Settings:AppDataPath"]))
            {
                AppHelper.AppDataPath = configuration["Settings:AppDataPath"];
            }
            return configuration;
        }

        /// <summary>Serilog to the console and AppData/logs/agent.log, at the configured level, Debug in debug mode.</summary>
        private static void ConfigureLogging(IConfiguration configuration)
        {
            LogConfigurationHelper.SetConfiguration(configuration);
            if (System.Enum.TryParse<Serilog.Events.LogEventLevel>(configuration["Serilog:MinimumLevel:Default"], true, out var level))
            {
                LogConfigurationHelper.SetLogMinimumLevelDefault(level);
            }
            LogConfigurationHelper.SetLogMinimumLevel(DebuggingService.LoadDebugConfig()?.DebugMode == true
                ? Serilog.Events.LogEventLevel.Debug
                : LogConfigurationHelper.LogMinimumLevelDefault);
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(LogConfigurationHelper.LoggingLevelSwitch)
                .WriteTo.Console()
                .WriteTo.File(AppHelper.CombineAppDataPath("logs", "agent.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
            LogConfigurationHelper.SyncLogMinimumLevel();
        }

        private static int RemoveService()
        {
            if (!OperatingSystem.IsWindows())
            {
                Log.Error("-uninstall / -reinstall remove the Windows service; nothing to do on this system");
                return 1;
            }
            return new ServiceRemover(Log.Logger).ForceDeleteService() ? 0 : 1;
        }

        /// <summary>The services the agent's constructors ask for, each one instance.</summary>
        public static ServiceProvider BuildServices(IConfiguration configuration)
        {
            DbProviderFactories.RegisterFactory(ThreadSafeConstants.SqliteProviderKey, SqliteFactory.Instance);
            var services = new ServiceCollection();
            services.AddSingleton(configuration);
            services.AddLogging(builder => builder.AddSerilog());
            services.Configure<AppOptions>(configuration.GetSection("App"));
            services.Configure<BufferOptions>(configuration.GetSection("Buffer"));
            services.Configure<GroupTasksOptions>(configuration.GetSection("GroupTasks"));
            services.Configure<SnmpScannerOptions>(configuration.GetSection("SnmpScanner"));
            services.Configure<NotifyOptions>(configuration.GetSection("Notify"));
            services.Configure<PollyOptions>(configuration.GetSection("Polly"));
            services.Configure<FeedbackOptions>(configuration.GetSection("Feedback"));

            var pollyOptions = configuration.GetSection("Polly").Get<PollyOptions>() ?? new PollyOptions();
            var proxy = configuration.GetSection("Proxy").Get<ProxyConfig>();
            if (proxy?.Host != null)
            {
                services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { Proxy = new WebProxy(proxy.Host, proxy.Port) }));
            }
            foreach (var name in new[] { "default", string.Empty, ClientType.Stat, Constant.pOW4tm, KnownRequestType.UpdateSettingsService_v2, Services.Constants.CLIENT_NAME, "SettingsService" })
            {
                PollyService.ConfigureHttpClient(services.AddHttpClient(name), pollyOptions);
            }
            services.AddHttpClient(nameof(WaitConnectionService));

            services.AddSingleton<ISettingsService, SettingsService>();
            services.AddSingleton<IStorageManager, StorageManagerService>();
            services.AddSingleton<IPluginTaskService, PluginTaskService>();
            services.AddSingleton<IAgentService, AgentService>();
            services.AddSingleton<IRegisterService, RegisterService>();
            services.AddSingleton<IWaitConnectionService, WaitConnectionService>();
            services.AddSingleton<IAgentTaskManager, AgentTaskManager>();
            services.AddSingleton<ITaskDataFactory, TaskDataFactory>();
            services.AddSingleton<IBufferService, BufferService>();
            services.AddSingleton<IBufferHandeService, BufferHandeService>();
            services.AddSingleton<IGroupTaskService, GroupTaskService>();
            services.AddSingleton<ISnmpScannerService, SnmpScannerService>();
            services.AddSingleton<ICheckHidService, CheckHidService>();
            services.AddSingleton<ICheckMemoryService, CheckMemoryService>();
            services.AddSingleton<ICheckUpdateService, CheckUpdateService>();
            services.AddSingleton<IUpdateSettingsService, UpdateSettingsService>();
            services.AddSingleton<IUpdateAlertSettingsService, UpdateAlertSettingsService>();
            services.AddSingleton<IUpdateCommonSettingsService, UpdateCommonSettingsService>();
            services.AddSingleton<INetworkService, NetworkService>();
            services.AddSingleton<INotifyService, NotifyService>();
            services.AddSingleton<IPollyService, PollyService>();
            services.AddSingleton<ISecurityService, SecurityService>();
            services.AddSingleton<ISoftwareService, SoftwareService>();
            services.AddSingleton<IFeedbackService, FeedbackService>();
            services.AddSingleton<CommandService>();
            services.AddSingleton<ICommandService>(sp => sp.GetRequiredService<CommandService>());
            services.AddSingleton<ICommandContext>(sp => sp.GetRequiredService<CommandService>());
            return services.BuildServiceProvider();
        }
    }
}
