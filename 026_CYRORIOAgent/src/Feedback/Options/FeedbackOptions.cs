/*
 * Holds the settings for what a diagnostic archive collects, which the feedback service passes to
 * the zip builder. It also keeps static default lists of event log names and per-platform file
 * paths. Instance values come from options binding, while the static arrays are shared by every
 * instance.
 */
namespace CYRORIO.Agent.Feedback.Options
{
    public sealed class FeedbackOptions
    {
        /// <summary>
        /// Its value is the same braces token that is written inside each Windows default path.
        /// </summary>
        public const string CYRORIOAgentProductKey = "{CYRORIOAgentProductKey}";

        /// <summary>
        /// This has no initializer, so it stays null unless options binding supplies it.
        /// </summary>
        public string[] Paths { get; set; }

        /// <summary>
        /// This is also null unless bound, because the Application and System defaults below are
        /// separate static arrays.
        /// </summary>
        public string[] WindowsEventLogs { get; set; }

        /// <summary>
        /// Defaults to true, and this value is copied into the archive parameters as SystemInfo.
        /// </summary>
        public bool SystemInfo { get; set; } = true;

        /// <summary>
        /// Defaults to 7 when binding gives no value.
        /// </summary>
        public int WindowsEventMaxDays { get; set; } = 7;

        #region Paths

        /// <summary>
        /// Array of default paths.
        /// </summary>
        public static readonly string[] WindowsEventLogsDefault = new string[] { "Application", "System" };

        /// <summary>
        /// Windows entries mix absolute folders under the all-users profile variable, relative
        /// folders starting at the current directory marker, and wildcard file patterns such as
        /// *.log.
        /// </summary>
        public static readonly string[] WindowsPathsDefault = new string[]
        {
            @"%ALLUSERSPROFILE%\{CYRORIOAgentProductKey}\logs",
            @"%ALLUSERSPROFILE%\{CYRORIOAgentProductKey}\logs\plugins",
            @"%ALLUSERSPROFILE%\{CYRORIOAgentProductKey}\Plugins\Temporary\Raw",
            @"%ALLUSERSPROFILE%\{CYRORIOAgentProductKey}\Plugins\Persistent\Updates",
            @"%ALLUSERSPROFILE%\{CYRORIOAgentProductKey}\Plugins\Persistent\Storages",
            @"%ALLUSERSPROFILE%\{CYRORIOAgentProductKey}\Plugins\Persistent\Policy",
            @"%ALLUSERSPROFILE%\{CYRORIOAgentProductKey}\Plugins\Persistent\Alerts",
            @".\logs",
            @".\logs\plugins",
            @".\*.config",
            @".\*.log",
            @".\*.installlog",
        };

        /// <summary>
        /// macOS entries are all absolute. Besides the log and plugin folders they include property
        /// list files and one wildcard pattern for config files.
        /// </summary>
        public static readonly string[] MacPathsDefault = new string[]
        {
            @"/Library/Application Support/CYRORIOAgent/logs",
            @"/Library/Application Support/CYRORIOAgent/logs/plugins",
            @"/Library/Application Support/CYRORIOAgent/Plugins/Temporary/Raw",
            @"/Library/Application Support/CYRORIOAgent/Plugins/Temporary/WatchDogData",
            @"/Library/Application Support/CYRORIOAgent/Plugins/Persistent/Storages",
            @"/Library/Application Support/CYRORIOAgent/Plugins/Persistent/Policy",
            @"/Library/Application Support/CYRORIOAgent/Plugins/Persistent/Alerts",
            @"/Library/Preferences/com.sylerio.plist",
            @"/Library/LaunchDaemons/com.sylerio.rmmagent.plist",
            @"/Library/LaunchDaemons/com.sylerio.rmmwatchdog.plist",
            @"/Applications/CYRORIOAgent.app/Contents/Frameworks/config",
            @"/Library/Application Support/CYRORIOAgent/*.config",
        };

        /// <summary>
        /// Linux entries are absolute folders and files, including the system os-release file and
        /// one wildcard pattern for config files.
        /// </summary>
        public static readonly string[] LinuxPathsDefault = new string[]
        {
            @"/usr/share/CYRORIOAgent/logs",
            @"/usr/share/CYRORIOAgent/logs/plugins",
            @"/usr/share/CYRORIOAgent/Plugins/Persistent/Raw",
            @"/usr/share/CYRORIOAgent/Plugins/Persistent/Storages",
            @"/usr/share/CYRORIOAgent/Plugins/Persistent/Policy",
            @"/usr/share/CYRORIOAgent/Plugins/Persistent/Alerts",
            @"/etc/sylerio/sylerio.conf",
            @"/usr/share/CYRORIOAgent/*.config",
            @"/etc/os-release",
        };
        #endregion
    }
}
