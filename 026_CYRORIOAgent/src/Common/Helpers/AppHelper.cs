using CYRORIO.Agent.Constants;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Reflection;

namespace CYRORIO.Agent.Common.Helpers
{
    /// <summary>Paths, processes and host facts of the agent.</summary>
    public static class AppHelper
    {
        /// <summary>Root of the agent's data (logs, stores, flags); the Main may point it elsewhere (setting "AppDataPath").</summary>
        public static string AppDataPath { get; set; } = DefaultAppDataPath();

        public static string PersistentDir => CombineAppDataPath("Plugins", "Persistent");

        private static string DefaultAppDataPath()
        {
            if (OperatingSystem.IsWindows())
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AgentConstants.GetCyrorioAgentProductName());
            return OperatingSystem.IsMacOS() ? "/Library/Application Support/CYRORIOAgent" : "/usr/share/CYRORIOAgent";
        }

        public static Version GetCyrorioAgentAssemblyVersion() => (Assembly.GetEntryAssembly() ?? typeof(AppHelper).Assembly).GetName().Version;

        public static string GetAppDirectoryName() => AppContext.BaseDirectory;

        public static string CombineAppDataPath(params string[] parts) => Path.Combine(new[] { AppDataPath }.Concat(parts).ToArray());

        /// <summary>The instance lock file, where the tray launcher (024) polls it: CommonApplicationData/&lt;product&gt;/Agent/&lt;name&gt;.lock.</summary>
        public static string GetLockFilePath(string name) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AgentConstants.GetCyrorioAgentProductName(), "Agent", name + ".lock");

        /// <summary>While this file exists the tray hides its icon; the agent writes it from the server's HideTrayIcon.</summary>
        public static string TraySettingsHidePath => CombineAppDataPath("traysettings.hide");

        public static string GetComputerName() => Environment.MachineName;

        public static string GetTimeZone() => TimeZoneInfo.Local.Id;

        public static bool IsDebian() => File.Exists("/etc/debian_version");

        public static bool IsRpm() => !IsDebian() && (File.Exists("/usr/bin/rpm") || File.Exists("/bin/rpm"));

        /// <summary>Starts a program without a shell; <paramref name="verb"/> is the shell verb on Windows ("runas").</summary>
        public static Process Run(string fileName, string arguments, string workingDirectory = null, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal, string verb = null)
        {
            var info = new ProcessStartInfo(fileName, arguments ?? string.Empty)
            {
                WorkingDirectory = string.IsNullOrEmpty(workingDirectory) ? string.Empty : workingDirectory,
                WindowStyle = windowStyle,
                UseShellExecute = verb != null,
                Verb = verb ?? string.Empty,
            };
            return Process.Start(info);
        }

        /// <summary>Removes the agent: its uninstall verb on Windows, the system package on Linux.</summary>
        public static void Uninstall(ILogger logger)
        {
            var product = AgentConstants.GetCyrorioAgentProductName();
            logger.LogInformation("Uninstalling {Product}", product);
            if (OperatingSystem.IsWindows())
                Run(Path.Combine(GetAppDirectoryName(), AgentConstants.GetCyrorioAgentServiceName()), "-uninstall", GetAppDirectoryName(), ProcessWindowStyle.Hidden);
            else if (IsDebian())
                Run("dpkg", "-r " + product);
            else if (IsRpm())
                Run("rpm", "-e " + product);
            else
                logger.LogWarning("Uninstall is not supported on this system");
        }
    }
}
