namespace CYRORIO.macOS.Plugins.CommonDefines
{
    // Inside CYRORIO.macOS.*, the qualifier "Plugins.CommonDefines" / "CommonDefines" lands here:
    // these forward to the shared definitions in CYRORIO.Plugins.CommonDefines and CommonDefines.
    public static class CommonPaths
    {
        public static string CrashReportsDir => global::CYRORIO.Plugins.CommonDefines.CommonPaths.CrashReportsDir;
        public static string ScriptsDir => global::CYRORIO.Plugins.CommonDefines.CommonPaths.ScriptsDir;
    }

    public static class SettingsAlerts
    {
        public static global::CYRORIO.Alert.Models.NotificationSettings.CyrorioAlertNotification Settings => global::CYRORIO.Plugins.CommonDefines.SettingsAlerts.Settings;
    }

    public static class SettingsReports
    {
        public static int ProcessesMaxCountForReport => global::CommonDefines.SettingsReports.ProcessesMaxCountForReport;
    }
}
