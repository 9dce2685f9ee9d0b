/*
 * Returns one of two fixed name sets for the agent's launcher, service executable, process,
 * product, service display name and event log source, and also holds install-command constants.
 * Each getter asks IsInternalode, which looks for a file named internal.config in the
 * application's base directory and picks the internal set when that file is there. The answer is
 * cached in a static field on the first call. All getters in one process therefore agree, and
 * later changes to the file have no effect until the process restarts.
 */
using System;
using System.IO;

namespace CYRORIO.Agent.Constants
{
    public class AgentConstants
    {
        private const string InternalFlagFileName = "internal.config";
        private const string CyrorioAgentLauncherName = "CYRORIO.Agent.Launcher.exe";
        private const string InternalCyrorioAgentLauncherName = "Internal.CYRORIO.Agent.Launcher.exe";
        private const string CyrorioAgentServiceName = "CYRORIO.Agent.exe";
        private const string InternalCyrorioAgentServiceName = "Internal.CYRORIO.Agent.exe";
        private const string CyrorioAgentProcessName = "CYRORIO.Agent";
        private const string InternalCyrorioAgentProcessName = "Internal.CYRORIO.Agent";
        private const string CyrorioAgentProductName = "CYRORIO Agent";
        private const string InternalCyrorioAgentProductName = "Internal CYRORIO Agent";
        private const string CyrorioAgentServiceDisplayName = "Online Remote Monitoring and Management Service";
        private const string InternalCyrorioAgentServiceDisplayName = "Internal Online Remote Monitoring and Management Service";
        private const string ApplicationLogSource = "CYRORIOAgent";
        private const string InternalApplicationLogSource = "InternalCYRORIOAgent";
        public const string CyrorioAgentDllName = "CYRORIO.Agent.dll";

        // Install command lines (CommandInstallApp): "%FILE%" stands for the downloaded file, and
        // "#program#arguments" runs it with its own interpreter.
        public const string INSTALL_ARGUMENT_SILENT = "";
        public const string INSTALL_ARGUMENT_RESTART = "/forcerestart";
        public const string INSTALL_ARGUMENT_SPASE = " ";
        /// <summary>
        /// Ends with a space, so text appended straight after it stays a separate command-line
        /// argument.
        /// </summary>
        public const string WINDOWS_SILENT_FLAG = "/quiet ";
        public const string SCRIPT_PATH_URL_TOKEN = "%FILE%";
        /// <summary>
        /// Under the format described above, this runs /bin/sh with "-x" followed by the downloaded
        /// file's path in place of %FILE%.
        /// </summary>
        public const string SCRIPT_PATH_URL_EXAMPLE = "#/bin/sh#-x %FILE%";
        public const string MACOS_SHELL_BASH = "/bin/bash";
        public const string LINUX_SHELL_BASH = "/bin/bash";
        public const string LINUX_SHELL_BASH_SYMLINC = "/usr/bin/bash";

        /// <summary>
        /// Null means the mode is not yet decided; once IsInternalode sets it, nothing clears it,
        /// so the mode stays fixed for the life of the process.
        /// </summary>
        private static bool? _isInternalMode;

        /// <summary>
        /// Like each getter below, returns the internal name only when IsInternalode is true, e.g.
        /// "Internal.CYRORIO.Agent.Launcher.exe" when internal.config sits beside the running
        /// program.
        /// </summary>
        public static string GetCyrorioAgentLauncherName()
        {
            if (!AgentConstants.IsInternalode())
            {
                return CyrorioAgentLauncherName;
            }

            return InternalCyrorioAgentLauncherName;
        }

        public static string GetCyrorioAgentServiceName()
        {
            if (!AgentConstants.IsInternalode())
            {
                return CyrorioAgentServiceName;
            }

            return InternalCyrorioAgentServiceName;
        }

        public static string GetCyrorioAgentProcessName()
        {
            if (!AgentConstants.IsInternalode())
            {
                return CyrorioAgentProcessName;
            }

            return InternalCyrorioAgentProcessName;
        }
        public static string GetCyrorioAgentProductName()
        {
            if (!AgentConstants.IsInternalode())
            {
                return CyrorioAgentProductName;
            }

            return InternalCyrorioAgentProductName;
        }
        public static string GetCyrorioAgentServiceDisplayName()
        {
            if (!AgentConstants.IsInternalode())
            {
                return CyrorioAgentServiceDisplayName;
            }

            return InternalCyrorioAgentServiceDisplayName;
        }

        public static string GetApplicationLogSource()
        {
            if (!AgentConstants.IsInternalode())
            {
                return ApplicationLogSource;
            }

            return InternalApplicationLogSource;
        }

        /// <summary>
        /// Decides the mode on the first call and returns the cached value on every later one.
        /// </summary>
        public static bool IsInternalode()
        {
            try
            {
                if (AgentConstants._isInternalMode.HasValue)
                {
                    return AgentConstants._isInternalMode.Value;
                }
                else
                {
                    // Caching false before probing means that if the path lookup or File.Exists
                    // throws, later calls return the cached false instead of probing again.
                    AgentConstants._isInternalMode = false;
                    if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AgentConstants.InternalFlagFileName)))
                    {
                        AgentConstants._isInternalMode = true;
                    }
                    return AgentConstants._isInternalMode.Value;
                }
            }
            catch
            {
                // Reached only on that failure, so this result matches what the field already
                // holds.
                return false;
            }
        }
    }
}
