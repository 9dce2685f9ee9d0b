using System.Net;
using System.Net.Http;
using CYRORIO.Agent.Common.Models;
using CYRORIO.Agent.Feedback.Options;
using CYRORIO.Agent.Feedback.Services;
using CYRORIO.Agent.Settings.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;

namespace CYRORIO.TrayApp
{
    partial class Program
    {
        /// <summary>Configuration, loggers and the services App reads; everything Main does before the UI or a switch runs.</summary>
        internal static void Init()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Configuration = CreateHostBuilder(RootDir, out var logs);
            AppInformation = GetAppInformation();
            BootLogger = BuildBootLogger();
            BootLogger.Information(logs);

            // No proxy host means a direct connection.
            ProxyConfig = Configuration.GetSection("Proxy").Get<ProxyConfig>() ?? new ProxyConfig();
            var services = new ServiceCollection()
                .AddLogging(builder => builder.AddSerilog(BuildLogger(), dispose: true))
                .AddSingleton(Configuration)
                .AddSingleton<ISettingsService, SettingsService>()
                .AddSingleton<IFeedbackService, FeedbackService>()
                .Configure<FeedbackOptions>(Configuration.GetSection("Feedback"));
            services.AddHttpClient("default").ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                UseProxy = !string.IsNullOrEmpty(ProxyConfig.Host),
                Proxy = string.IsNullOrEmpty(ProxyConfig.Host) ? null : new WebProxy(ProxyConfig.Host, ProxyConfig.Port),
            });
            ServiceProvider = services.BuildServiceProvider();

            Logger = ServiceProvider.GetRequiredService<ILogger<Program>>();
            SettingsService = ServiceProvider.GetRequiredService<ISettingsService>();
            FeedbackService = ServiceProvider.GetRequiredService<IFeedbackService>();
        }
    }
}
