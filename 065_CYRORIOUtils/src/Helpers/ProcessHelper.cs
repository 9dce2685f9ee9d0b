/*
 * Starts an external program through the shell and returns the Process. Run picks the start
 * routine by operating system: Windows uses one routine, while macOS and Linux share the other.
 * Any other platform gets PlatformNotSupportedException. Both routines set the working directory
 * only when one is given, and only the Windows routine sets LoadUserProfile.
 */
using System.Diagnostics;
using System.Runtime.Versioning;

namespace CYRORIO.Utils.Helpers
{
    public static class ProcessHelper
    {
        [UnsupportedOSPlatform("android")]
        public static Process Run(string fileName, string arguments = "", string workingDirectory = "", ProcessWindowStyle processWindowStyle = ProcessWindowStyle.Normal)
        {
            if (OperatingSystem.IsWindows())
            {
                return RunOnWindows(fileName, arguments, workingDirectory, processWindowStyle);
            }
            else if (OperatingSystem.IsMacOS())
            {
                return RunOnMac(fileName, arguments, workingDirectory, processWindowStyle);
            }
            else if (OperatingSystem.IsLinux())
            {
                return RunOnMac(fileName, arguments, workingDirectory, processWindowStyle);
            }

            // Reached on any platform that is neither Windows, macOS nor Linux.
            throw new PlatformNotSupportedException();
        }

        [SupportedOSPlatform("windows")]
        private static Process RunOnWindows(string fileName, string arguments = "", string workingDirectory = "", ProcessWindowStyle processWindowStyle = ProcessWindowStyle.Normal)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                UseShellExecute = true,
                LoadUserProfile = false,
                WindowStyle = processWindowStyle
            };

            // A null, empty or whitespace-only value leaves the default working directory in
            // place.
            if (!string.IsNullOrWhiteSpace(workingDirectory))
            {
                startInfo.WorkingDirectory = workingDirectory;
            }

            // Process.Start can return null when no new process is started, for example when the
            // shell hands the file to an application that is already running.
            return Process.Start(startInfo);
        }

        [SupportedOSPlatform("macOS")]
        [SupportedOSPlatform("linux")]
        private static Process RunOnMac(string fileName, string arguments = "", string workingDirectory = "", ProcessWindowStyle processWindowStyle = ProcessWindowStyle.Normal)
        {
            // Same options as on Windows minus LoadUserProfile, a property ProcessStartInfo
            // supports only on Windows.
            var startInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                UseShellExecute = true,
                WindowStyle = processWindowStyle
            };

            if (!string.IsNullOrWhiteSpace(workingDirectory))
            {
                startInfo.WorkingDirectory = workingDirectory;
            }

            return Process.Start(startInfo);
        }
    }
}
