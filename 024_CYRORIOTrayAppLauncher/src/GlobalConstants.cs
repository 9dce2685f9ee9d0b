/*
 * Resolves the names this launcher uses for itself, the tray app, the agent product folder and the
 * event log source. Each getter picks a regular or an "Internal" variant, depending on whether
 * internal.config sits in the application base directory. That file is probed once and the result
 * cached, so all getters agree for the life of the process.
 */
using System;
using System.IO;

namespace CYRORIO.TrayAppLauncher
{
    public static class GlobalConstants
    {
        public const string LoggerName = "LOGGER";

        private const string ApplicationLogSource = "CYRORIOTrayAppLauncher";
        private const string InternalApplicationLogSource = "InternalCYRORIOTrayAppLauncher";
        private const string InternalFlagFileName = "internal.config";
        private const string TrayAppName = "CYRORIO.TrayApp";
        private const string InternalTrayAppName = "Internal.CYRORIO.TrayApp";
        private const string CyrorioAgentProductName = "CYRORIO Agent";
        private const string InternalCyrorioAgentProductName = "Internal CYRORIO Agent";
        private const string TrayAppLauncherName = "CYRORIO.TrayAppLauncher";
        private const string InternalTrayAppLauncherName = "Internal.CYRORIO.TrayAppLauncher";

        /// <summary>
        /// Null until the first IsInternalMode call, then holds the cached answer, so creating or
        /// deleting internal.config while the process runs changes nothing.
        /// </summary>
        private static bool? _isInternalMode;

        /// <summary>
        /// With internal.config present this yields "Internal.CYRORIO.TrayApp", otherwise
        /// "CYRORIO.TrayApp"; the other getters follow the same pattern.
        /// </summary>
        public static string GetTrayAppName()
        {
            if (!IsInternalMode())
            {
                return TrayAppName;
            }
            return InternalTrayAppName;
        }

        public static string GetCyrorioAgentProductName()
        {
            if (!IsInternalMode())
            {
                return CyrorioAgentProductName;
            }
            return InternalCyrorioAgentProductName;
        }

        public static string GetTrayAppLauncherName()
        {
            if (!IsInternalMode())
            {
                return TrayAppLauncherName;
            }
            return InternalTrayAppLauncherName;
        }

        public static string GetApplicationLogSource()
        {
            if (!IsInternalMode())
            {
                return ApplicationLogSource;
            }
            return InternalApplicationLogSource;
        }

        public static bool IsInternalMode()
        {
            try
            {
                if (_isInternalMode.HasValue)
                {
                    return _isInternalMode.Value;
                }
                // Cached as false before the probe, so if the probe throws, the catch returns
                // false and later calls reuse that false instead of probing again.
                _isInternalMode = false;
                if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, InternalFlagFileName)))
                {
                    _isInternalMode = true;
                }
                return _isInternalMode.Value;
            }
            catch
            {
                return false;
            }
        }
    }
}
