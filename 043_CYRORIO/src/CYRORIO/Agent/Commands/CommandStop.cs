/*
 * Stops the running agent service with the platform's own service tool, either directly or after a
 * delay on a background task. Every exception, including the PlatformNotSupportedException thrown
 * here, is swallowed, so callers get no sign of failure.
 */
using System.Diagnostics;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Constants;
using CYRORIO.Agent.Extensions;

namespace CYRORIO.Agent.Commands;

/// <summary>
///     The service stopping command executor.
/// </summary>
public static class CommandStop
{
    /// <summary>
    ///     The command executor.
    /// </summary>
    public static void Execute()
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                // When a launcher executable sits beside the application, it is run with no
                // arguments instead of sc.exe.
                var launcherPath = Path.Combine(
                    AppHelper.GetAppDirectoryName(),
                    AgentConstants.GetCyrorioAgentLauncherName());

                // Check if in split mode.
                if (File.Exists(launcherPath))
                {
                    Utils.SystemHelper.WriteLog($"{AgentConstants.GetApplicationLogSource()}: Run '{launcherPath}' with arguments '{string.Empty}'.", AgentConstants.GetApplicationLogSource());

                    AppHelper.Run(launcherPath, string.Empty);
                }
                else
                {
                    // The current process name is passed to sc stop as the Windows service name.
                    var agentName = Process.GetCurrentProcess().ProcessName;

                    Utils.SystemHelper.WriteLog($"{AgentConstants.GetApplicationLogSource()}: Run 'sc.exe' with arguments '{agentName}'.", AgentConstants.GetApplicationLogSource());

                    AppHelper.Run("sc.exe", "stop " + agentName);
                }

                // Returning here keeps the non-Windows branches below from running on Windows.
                return;
            }

            if (OperatingSystem.IsMacOS())
            {
                const string serviceLabel = "com.LandaDor.CYRORIO.Agent";

                // bootout on the system domain unloads the launchd job with this label.
                var arguments = "bootout system/" + serviceLabel;

                AppHelper.Run("launchctl", arguments, serviceLabel);
            }
            else if (OperatingSystem.IsLinux())
            {
                // Only Debian- or RPM-based distributions are handled; others throw, and the catch
                // below discards the exception.
                if (AppHelper.IsDebian() || AppHelper.IsRpm())
                {
                    const string arguments = "stop msp360rmm";

                    AppHelper.Run("systemctl", arguments);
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
            // ignored
        }
    }

    /// <summary>
    ///     The command executor in the form of an independent task.
    /// </summary>
    public static void RunTask(int delay = 100) => Task.Run(async () =>
    {
        // The stop waits for the delay, 100 ms by default. The task is not returned, so callers
        // cannot await it or see its outcome.
        await Task.Delay(delay);

        Execute();
    });
}
