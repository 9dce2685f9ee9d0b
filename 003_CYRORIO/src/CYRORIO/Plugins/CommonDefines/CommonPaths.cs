/*
 * Resolves the agent's folder and file locations and creates the folder tree the first time the
 * class is used. AgentDir chooses a root folder for each operating system. Every other path is
 * built from that root with Path.Combine each time it is read, so changing AgentDir moves the
 * whole tree. The static constructor runs before any member is first used; it creates the
 * directories and ignores every failure, so callers may still find a folder missing. On the branch
 * that is neither Linux nor macOS, the last segment of the root depends on IsInternalode, which
 * looks once for a flag file beside the executable.
 */
using System.Text;

using static System.Environment;

namespace CYRORIO.Plugins.CommonDefines;

public static class CommonPaths
{
    /// <summary>
    /// Checking for the existence is performed only at the start of the application.
    /// </summary>

    private const string InternalFlagFileName = "internal.config";
    /// <summary>
    /// Stays null until IsInternalode first runs. After that it holds the cached answer for the
    /// life of the process, so adding or removing the flag file later changes nothing.
    /// </summary>
    private static bool? _isInternalMode;
    private const string CyrorioAgentProductName = "CYRORIO Agent";
    private const string InternalCyrorioAgentProductName = "Internal CYRORIO Agent";

    /// <summary>
    /// Linux gets a fixed folder under /usr/share and macOS a fixed folder under
    /// /Library/Application Support. Any other system gets a product-named folder under the common
    /// application data folder, which is ProgramData on Windows.
    /// </summary>
    public static string AgentDir
    {
        get
        {
            switch (OperatingSystem.IsMacOS())
            {
                // Matches when IsMacOS is false and IsLinux is true. The default branch is
                // evaluated last wherever it is written, so it covers every system that is neither
                // Linux nor macOS.
                case false when OperatingSystem.IsLinux():
                    return "/usr/share/CYRORIOAgent";
                default:
                    // Calls GetCyrorioAgentProductName, so on this branch reading AgentDir
                    // triggers the internal-mode check and fixes its cached result.
                    return Path.Combine(
                        GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                        GetCyrorioAgentProductName());
                case true:
                    return "/Library/Application Support/CYRORIOAgent";
            }
        }
    }

    /// <summary>
    /// None of these properties is cached; each read recombines the path from AgentDir. The file
    /// properties are only paths, and this class never creates those files.
    /// </summary>
    public static string PluginsDir => Path.Combine( AgentDir, "Plugins" );
    public static string TemporaryDir => Path.Combine( PluginsDir, "Temporary" );
    public static string PersistentDir => Path.Combine( PluginsDir, "Persistent" );
    public static string ScriptsDir => Path.Combine( TemporaryDir, "ScriptsTemp" );
    public static string PowerShellHistoryDir => Path.Combine( TemporaryDir, "PowerShellProcessesTemp" );
    public static string PowerShellExchangeDir => Path.Combine( TemporaryDir, "PowerShellExchangeDir" );
    public static string UpdatesDir => Path.Combine( TemporaryDir, "UpdatesDISMTemp" );
    public static string RawDir => Path.Combine( PersistentDir, "Raw" );
    public static string MacOSWatchdogDataDir => Path.Combine( TemporaryDir, "WatchDogData" );
    public static string StorageDir => Path.Combine( PersistentDir, "Storages" );
    public static string PolicyDir => Path.Combine( PersistentDir, "Policy" );
    public static string UpdatesMapDir => Path.Combine( PersistentDir, "Updates" );
    public static string CrashReportsDir => Path.Combine( PersistentDir, "CrashReports" );
    public static string AlertsDir => Path.Combine( PersistentDir, "Alerts" );
    public static string SchedulerDir => Path.Combine( PersistentDir, "Scheduler" );
    /// <summary>
    /// Fixed absolute macOS locations that do not follow AgentDir, unlike the paths built from it.
    /// </summary>
    public static string MacOSWatchdogApplicationDir => @"/Applications/CYRORIOAgent.app/Contents/Frameworks/Watchdog";
    public static string MacOSAgentPlistFile => "/Library/LaunchDaemons/com.sylerio.rmmagent.plist";
    public static string ErrorCountsFile => Path.Combine( PersistentDir, "LastDayErrorCounts.json" );
    public static string PSHistoryFile => Path.Combine(PowerShellHistoryDir, "PSHistory.json");
    public static string UpdatesInstalledFile => Path.Combine(UpdatesMapDir, "UpdatesMapInstalled__.json");
    public static string UpdatesAvailableFile => Path.Combine(UpdatesMapDir, "UpdatesMapAvailable__.json");
    public static string UpdatesStatusFile => Path.Combine(UpdatesMapDir, "UpdatesMapStatus__.json");
    public static string HostBufferFile => Path.Combine( PersistentDir, "HostBuffer.json" );
    public static string AVAlertLogFile => Path.Combine( AlertsDir, "AntivirusAlertLog.json" );
    public static string SchedulerFile => Path.Combine( SchedulerDir, "Scheduler.json" );
    public static string UpdatesPolicyFile => Path.Combine( PolicyDir, "UpdatesPolicy.json" );
    public static string PolicyTestFIle => Path.Combine( PolicyDir, "test" );
    public static string AlertSettingsFile => Path.Combine( PersistentDir, "AlertSettings.json" );
    public static string AlertPostActionsFile => Path.Combine( PersistentDir, "PostActions.json" );
    public static string AlertSettingsTimeFile => Path.Combine( PersistentDir, "AlertSettingsTime.json" );
    public static string LastRootErrorFile => Path.Combine( AgentDir, "LastRootError.txt" );
    public static string MacOSWatchdogRecordFile => Path.Combine( MacOSWatchdogDataDir, "WDControlRecord" );
    public static string MacOSWatchdogReportFile => Path.Combine( MacOSWatchdogDataDir, "WDReport" );
    public static string MacOSWatchdogDllFileName => @"/Applications/CYRORIOAgent.app/Contents/Frameworks/Watchdog/rmmwatchdog.dll";

    /// <summary>
    /// Creates parents before children, although Directory.CreateDirectory also creates missing
    /// parents. Any exception stops the rest of the list silently because the catch swallows it.
    /// The constructor runs only once, so this class never retries a folder that failed.
    /// </summary>
    static CommonPaths()
    {
        try
        {
            if( ! Directory.Exists( AgentDir ) ) Directory.CreateDirectory( AgentDir );
            if( ! Directory.Exists( PluginsDir ) ) Directory.CreateDirectory( PluginsDir );
            if( ! Directory.Exists( TemporaryDir ) ) Directory.CreateDirectory( TemporaryDir );
            if( ! Directory.Exists( PersistentDir ) ) Directory.CreateDirectory( PersistentDir );
            if( ! Directory.Exists( PolicyDir ) ) Directory.CreateDirectory( PolicyDir );

            if( ! Directory.Exists( ScriptsDir ) ) Directory.CreateDirectory( ScriptsDir );
            if( ! Directory.Exists( UpdatesDir ) ) Directory.CreateDirectory( UpdatesDir );
            if( ! Directory.Exists( UpdatesMapDir ) ) Directory.CreateDirectory( UpdatesMapDir );
            if( ! Directory.Exists( PowerShellHistoryDir ) )
                Directory.CreateDirectory( PowerShellHistoryDir );
            if( ! Directory.Exists( PowerShellExchangeDir ) )
                Directory.CreateDirectory( PowerShellExchangeDir );

            if( ! Directory.Exists( AlertsDir ) ) Directory.CreateDirectory( AlertsDir );
            if( ! Directory.Exists( CrashReportsDir ) ) Directory.CreateDirectory( CrashReportsDir );

            if( ! Directory.Exists( RawDir ) ) Directory.CreateDirectory( RawDir );

            if( ! Directory.Exists( SchedulerDir ) )
                Directory.CreateDirectory( SchedulerDir );

            // On .NET, both Linux and macOS report PlatformID.Unix, so this block runs on either
            // of them; Windows skips it.
            if( Environment.OSVersion.Platform == PlatformID.Unix
                || Environment.OSVersion.Platform == PlatformID.MacOSX )
            {
                if( ! Directory.Exists( MacOSWatchdogApplicationDir ) )
                    Directory.CreateDirectory( MacOSWatchdogApplicationDir );
                if( ! Directory.Exists( MacOSWatchdogDataDir ) ) Directory.CreateDirectory( MacOSWatchdogDataDir );
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Supplies the last path segment of AgentDir on the branch that is neither Linux nor macOS.
    /// </summary>
    private static string GetCyrorioAgentProductName()
    {
        if(!IsInternalode())
        {
            return CyrorioAgentProductName;
        }

        return InternalCyrorioAgentProductName;
    }


    /// <summary>
    /// Looks for internal.config in the application's base directory on the first call and caches
    /// the answer; any exception yields false.
    /// </summary>
    public static bool IsInternalode()
    {
        try
        {
            if( _isInternalMode.HasValue )
                return _isInternalMode.Value;

            // Stored before the file check, so if the check below throws, later calls still return
            // this cached false.
            _isInternalMode = false;
            if( File.Exists( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, InternalFlagFileName ) ) )
                _isInternalMode = true;
            return _isInternalMode.Value;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Builds multi-line text with BASE, TEMPORARY and PERSISTENT headings separated by blank
    /// lines. It writes only the path strings and does not check that the folders exist.
    /// </summary>
    public static string GetFoldersReport()
    {
        var result = new StringBuilder();
        result.AppendLine()
            .AppendLine( "BASE FOLDERS" )
            .AppendLine()
            .AppendLine( PluginsDir )
            .AppendLine( TemporaryDir )
            .AppendLine( PersistentDir )
            .AppendLine()
            .AppendLine( "TEMPORARY FOLDERS" )
            .AppendLine()
            .AppendLine( ScriptsDir )
            .AppendLine( UpdatesDir )
            .AppendLine( PowerShellHistoryDir )
            .AppendLine( RawDir )
            .AppendLine( MacOSWatchdogDataDir )
            .AppendLine()
            .AppendLine( "PERSISTENT FOLDERS" )
            .AppendLine()
            .AppendLine( StorageDir )
            .AppendLine( PolicyDir )
            .AppendLine( UpdatesMapDir )
            .AppendLine( CrashReportsDir )
            .AppendLine( AlertsDir )
            .AppendLine();
        // The macOS section, which includes the LaunchDaemons plist path, is appended only when
        // running on macOS.
        if( OperatingSystem.IsMacOS() )
            result.AppendLine( "MacOS FOLDERS" )
                .AppendLine()
                .AppendLine( MacOSWatchdogApplicationDir )
                .AppendLine( MacOSAgentPlistFile )
                .AppendLine();

        return result.ToString();
    }
}
