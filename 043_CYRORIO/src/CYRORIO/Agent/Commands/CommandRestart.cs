/*
 * Restarts the agent on request, using a 60-second window to flag repeated calls. On Windows it
 * first tries to hand off to a launcher executable beside the app, run with "-r". Otherwise it
 * resets task hashes, deletes the update file and restarts through the platform's service manager:
 * sc on Windows, launchctl on macOS and systemctl on Debian or RPM Linux. Each path that proceeds
 * also restarts the check service in the background with a five-minute argument. RunTask defers
 * Execute onto the thread pool so the caller can respond first.
 */
using System;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Constants;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Services.Checkers;
using CYRORIO.Agent.Services.Factory;
using CYRORIO.Utils;
using System.Diagnostics;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Commands
{
    public static class CommandRestart
    {
        /// <summary>
        /// Time of the last restart that got far enough to act; MinValue means none, so the first
        /// call is never flagged as a duplicate.
        /// </summary>
        private static DateTime prevRestartExecuteTime = DateTime.MinValue;

        public static void Execute(ITaskDataFactory taskDataFactory, ICheckHidService checkHidService)
        {
            // A call within 60 seconds of the recorded time only writes a log entry here.
            if ((DateTime.Now - prevRestartExecuteTime).TotalSeconds <= 60)
            {
                SystemHelper.WriteLog(AgentConstants.GetApplicationLogSource() + ": duplicate restart call", AgentConstants.GetApplicationLogSource());
            }

            try
            {
                if (OperatingSystem.IsWindows())
                {
                    var agentLaincherPath = System.IO.Path.Combine(AppHelper.GetAppDirectoryName(), AgentConstants.GetCyrorioAgentLauncherName());

                    if (System.IO.File.Exists(agentLaincherPath))
                    {
                        // Stamped before launching, so a repeat call during the handoff is logged
                        // as a duplicate.
                        prevRestartExecuteTime = DateTime.Now;

                        Task.Run(() => checkHidService.Restart(TimeSpan.FromMinutes(5)));

                        SystemHelper.WriteLog(AgentConstants.GetApplicationLogSource() + ": Executing file: " + agentLaincherPath, AgentConstants.GetApplicationLogSource());

                        AppHelper.Run(agentLaincherPath, "-r", "", ProcessWindowStyle.Normal);

                        // Returning skips the hash reset and the service-manager restart below.
                        return;
                    }
                }

                // Reached on non-Windows systems, or on Windows when the launcher file is missing.
                taskDataFactory.ResetHashes();

                CyrorioUpdateHelper.DeleteUhFile();

                prevRestartExecuteTime = DateTime.Now;

                Task.Run(() => checkHidService.Restart(TimeSpan.FromMinutes(5)));

                if (OperatingSystem.IsWindows())
                {
                    var appName = Process.GetCurrentProcess().ProcessName;

                    SystemHelper.WriteLog($"{AgentConstants.GetApplicationLogSource()}: Restart {appName}.exe Windows", AgentConstants.GetApplicationLogSource());

                    // The stop and start are one command line joined by &&, so start follows only a
                    // successful stop.
                    AppHelper.Run("cmd", $"/c sc stop {appName} && sc start {appName}", "", ProcessWindowStyle.Normal);
                }
                else if (OperatingSystem.IsMacOS())
                {
                    var cyrorioFolder = "/Applications/cyrorio.app";
                    // Unload and load are one bash -c string joined with ';', so load runs even if
                    // unload fails.
                    var args = $"-c \"launchctl unload {cyrorioFolder}/Contents/Resources/gui.plist;" + $"launchctl load {cyrorioFolder}/Contents/Resources/gui.plist\"";

                    AppHelper.Run(AgentConstants.MACOS_SHELL_BASH, args, cyrorioFolder, ProcessWindowStyle.Normal);
                }
                else if (OperatingSystem.IsLinux())
                {
                    // Only Debian- or RPM-based systems are handled; others throw, and the catch
                    // below absorbs it.
                    if (AppHelper.IsDebian() || AppHelper.IsRpm())
                    {
                        var args = $"-c \"systemctl restart cyrorio.service\"";

                        AppHelper.Run("bash", args, "", ProcessWindowStyle.Normal);
                    }
                    else
                    { 
                        throw new PlatformNotSupportedException();
                    }
                }
                else
                {
                    throw new PlatformNotSupportedException();
                }
            }
            catch
            {
                // Any failure, including an unsupported platform, is swallowed. The timestamp,
                // possibly already set above, is cleared so a retry is not logged as a duplicate.
                prevRestartExecuteTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Starts Execute on the thread pool after delay milliseconds (100 by default) and returns
        /// at once without awaiting it.
        /// </summary>
        public static void RunTask(ITaskDataFactory taskDataFactory, ICheckHidService checkHidService, int delay = 100)
        {
            Task.Run(async () =>
            {
                await Task.Delay(delay); // we need this delay to return response

                Execute(taskDataFactory, checkHidService);
            });
        }
    }
}
