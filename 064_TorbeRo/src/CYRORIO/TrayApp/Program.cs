/*
 * Builds the tray process's configuration and Serilog loggers and keeps them in static fields for
 * the rest of the app. CreateHostBuilder stacks file and environment sources, then replaces every
 * JSON source with a protected one. It builds the configuration and hands back a text report of
 * the replaced files. Both logger builders read Configuration and AppInformation, so those fields
 * must be set first. BuildLogger also chooses the minimum level and installs its logger as the
 * global Log.Logger.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Extensions.Configuration.Json;
using CYRORIO.Agent.Common.Helpers;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Serilog.Settings.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using Serilog;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using CYRORIO.Agent.Settings.Options;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Agent.Common.Models;
using CYRORIO.Agent.Feedback.Services;
using CYRORIO.Agent.Common;

using Microsoft.Extensions.Http;
using CYRORIO.Agent.Feedback.Options;

using CYRORIO.Agent.Feedback;
using CYRORIO.Utils.Platform.Windows;
using CYRORIO.Agent.Constants;
using SELLARIO.Configuration;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.TrayApp
{
    partial class Program
    {
        /// <summary>
        /// The value is recomputed on each read from the assembly's location. Going through
        /// Uri.LocalPath turns a location such as C:\App\Tray.dll into the folder C:\App.
        /// </summary>
        private static string RootDir => Path.GetDirectoryName(new Uri(typeof(Program).Assembly.Location).LocalPath);
        private static IConfiguration Configuration;
        private static AppInformation AppInformation;
        private static IServiceProvider ServiceProvider;

        public static Serilog.ILogger BootLogger;
        public static Microsoft.Extensions.Logging.ILogger<Program> Logger;
        public static ISettingsService SettingsService;
        public static IFeedbackService FeedbackService;    
        public static ProxyConfig ProxyConfig;

        static IConfiguration CreateHostBuilder(string rootDir, out string logs)
        {
            var configBuilder = new ConfigurationBuilder()
                .AddFileConfiguration(rootDir)
                .AddEnvironmentConfiguration();

            // This must run before Build, because Build creates providers only from the sources
            // present at that moment.
            logs = ProtectJsonFiles(configBuilder);

            var builder = configBuilder.Build();
            LogConfigurationHelper.SetConfiguration(builder);
            return builder;
        }

        static string ProtectJsonFiles(IConfigurationBuilder builder)
        {
            var logMessage = new StringBuilder();

            logMessage.AppendLine("Protect json files {");

            // The sources are copied into an array first, because the loop removes items from
            // builder.Sources and changing a collection while enumerating it would throw.
            var jsonSources = builder.Sources.OfType<JsonConfigurationSource>().ToArray();

            foreach (var jsonSource in jsonSources)
            {
                builder.Sources.Remove(jsonSource);

                // Every JSON source must read from a PhysicalFileProvider; any other provider
                // makes this cast throw.
                var fileProvider = (PhysicalFileProvider)jsonSource.FileProvider;

                var fullPath = Path.Combine(fileProvider.Root, jsonSource.Path);
                // The provider root must be RootDir or lie beneath it. For example, with RootDir
                // C:\App and C:\App\appsettings.json, skipping 7 characters leaves
                // appsettings.json.
                var trimPath = fullPath.Substring(RootDir.Length + 1);

                logMessage.AppendLine($"{trimPath}");

                // Each file is re-added under its relative path, keeping its Optional flag, with
                // fixed entropy bytes and machine-wide DPAPI scope. The regex matches keys ending
                // in a non-space character followed by an underscore.
                builder.AddProtectedJsonFile(trimPath, jsonSource.Optional, Encoding.UTF8.GetBytes("<protection-entropy>"), DataProtectionScope.LocalMachine, new Regex($@"\S_\z"));
            }

            logMessage.AppendLine("}");

            return logMessage.ToString();
        }

        /// <summary>
        /// This logger reads only the TrayBootLogger section and has no level switch, so its level
        /// comes from that section alone.
        /// </summary>
        static Serilog.ILogger BuildBootLogger()
        {
            return new LoggerConfiguration()
                .Enrich.WithThreadId()
                .Enrich.WithThreadName()
                .Enrich.WithProperty("Type", AppInformation.Type)
                .Enrich.WithProperty("Version", AppInformation.Version)
                .Enrich.WithProperty("HostName", AppInformation.HostName)
                .Enrich.WithProperty("EnvironmentName", AppInformation.EnvironmentName)
                .ReadFrom.Configuration(Configuration, "TrayBootLogger")
                .CreateLogger()
                .ForContext<Program>();
        }

        static Serilog.ILogger BuildLogger()
        {
            var defaultLogLevelValue = Configuration.GetValue<string>("Serilog:MinimumLevel:Default");
            // The value is parsed case-insensitively, so "warning" yields Warning. A blank or
            // unknown value leaves the helper's default unchanged.
            if (!string.IsNullOrWhiteSpace(defaultLogLevelValue) && Enum.TryParse(typeof(Serilog.Events.LogEventLevel), defaultLogLevelValue, true, out var defaultLogLevel))
            {
                Agent.Common.Helpers.LogConfigurationHelper.SetLogMinimumLevelDefault((Serilog.Events.LogEventLevel)defaultLogLevel);
            }

            var logEventLevel = LogConfigurationHelper.LogMinimumLevelDefault;

            var debugConfig = CYRORIO.Agent.Settings.Services.DebuggingService.LoadDebugConfig();
            // Debug mode overrides the configured default: with Default set to Warning and
            // DebugMode true, the level becomes Debug. A null debug config keeps the default.
            if (debugConfig?.DebugMode == true)
            {
                logEventLevel = Serilog.Events.LogEventLevel.Debug;
            }

            LogConfigurationHelper.SetLogMinimumLevel(logEventLevel);

            Log.Logger = new LoggerConfiguration()
                .Enrich.WithThreadId()
                .Enrich.WithThreadName()
                .Enrich.WithProperty("Type", AppInformation.Type)
                .Enrich.WithProperty("Version", AppInformation.Version)
                .Enrich.WithProperty("HostName", AppInformation.HostName)
                .Enrich.WithProperty("EnvironmentName", AppInformation.EnvironmentName)
                .ReadFrom.Configuration(Configuration, "TrayLogger")
                .MinimumLevel.ControlledBy(LogConfigurationHelper.LoggingLevelSwitch)
                .CreateLogger();

            LogConfigurationHelper.SyncLogMinimumLevel();

            return Log.Logger;
        }        

        static AppInformation GetAppInformation()
        {
            var appInfo = Configuration.GetAppInformation();

            if (string.IsNullOrWhiteSpace(appInfo.Type))
            {
                var ns = typeof(Program).Namespace;
                // This falls back to the last two namespace segments: "A.B.C" gives "B.C", and
                // "CYRORIO.TrayApp" stays whole. The namespace needs at least one dot.
                appInfo.Type = ns.Substring(ns.LastIndexOf('.', ns.LastIndexOf('.') - 1) + 1);
            }

            return appInfo;
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only one level of InnerException is unwrapped. If the thrown object is not an
            // Exception, null is passed to the event log writer.
            var exception = e.ExceptionObject as Exception;
            if (exception?.InnerException != null)
                exception = exception.InnerException;

            WindowsEventLog.Error(exception, $"{GetApplicationLogSource()}> [{nameof(Program)}] UNHANDLED EXCEPTION", GetApplicationLogSource(), "Application");
        }

        static string GetApplicationLogSource()
        {
            return TrayConstants.GetApplicationLogSource();
        }
    }
}
