using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.Plugin.Commands
{
    public static class CommonCommand
    {
        /// <summary>The passive command a scheduled run executes.</summary>
        public static Command ScheduledCall()
        {
            return new Command(CommonCommandID.ScheduledCall).RegAsPassive();
        }
    }

    public static class ScriptLauncherCommandID
    {
        public const string Script = "Script";
    }

    public static class UpdateCommandID
    {
        public const string GetInfo = "GetInfo";
        public const string GetInstalled = "GetInstalled";
        public const string GetAvailable = "GetAvailable";
        public const string DownloadAndInstall = "DownloadAndInstall";
        public const string DownloadAndInstallAll = "DownloadAndInstallAll";
        public const string GetUpdateStatus = "GetUpdateStatus";
        public const string Uninstall = "Uninstall";
        public const string IsAutomaticUpdates = "IsAutomaticUpdates";
        public const string AutomaticUpdatesOn = "AutomaticUpdatesOn";
        public const string AutomaticUpdatesOff = "AutomaticUpdatesOff";
    }

    public static class SummaryCommandID
    {
        public const string GetInfo = "GetInfo";
        public const string GetRefreshedInfo = "GetRefreshedInfo";
        public const string GetPerformanceInfo = "GetPerformanceInfo";
        public const string Restart = "Restart";
        public const string Lock = "Lock";
    }

    public static class NetworkCommandID
    {
        public const string GetInfo = "GetInfo";
        public const string GetStatistic = "GetStatistic";
        public const string StatisticOn = "StatisticOn";
        public const string StatisticOff = "StatisticOff";
    }

    public static class HyperVCommandID
    {
        public const string GetInfo = "GetInfo";
        public const string GetState = "GetState";
        public const string GetVMNames = "GetVMNames";
        public const string Reboot = "Reboot";
        public const string Reset = "Reset";
        public const string Paused = "Paused";
        public const string Suspended = "Suspended";
        public const string Enabled = "Enabled";
        public const string Disabled = "Disabled";
        public const string RunHyperVService = "RunHyperVService";
        public const string StopHyperVService = "StopHyperVService";
    }
}
