namespace CYRORIO.Alert.Models.NotificationSettings
{
    /// <summary>
    /// Post-alert scripts, one slot per alert kind, with General alongside them; property names
    /// mirror those on CyrorioAlertNotification, so both sets must be kept aligned when an alert kind
    /// is added.
    /// </summary>
    public class CyrorioAlertPostAction
    {
        public PostActionScript General { get; set; }
        public PostActionScript HighCpuUsage { get; set; }
        public PostActionScript HighMemoryUsage { get; set; }
        public PostActionScript NoAntivirus { get; set; }
        public PostActionScript LowDiskSpace { get; set; }
        public PostActionScript NotUpdated { get; set; }
        public PostActionScript WrongSystemTime { get; set; }
        public PostActionScript SmartNotHealthy { get; set; }
        public PostActionScript ConnectionLoss { get; set; }
        public PostActionScript HighTemperature { get; set; }
        public PostActionScript SoftwareChanges { get; set; }
        public PostActionScript HardwareChanges { get; set; }
        public PostActionScript SnmpDevice { get; set; }
        public PostActionScript ServiceState { get; set; }
    }

    /// <summary>
    /// Same per-alert-kind layout as CyrorioAlertPostAction, but each slot holds a plain string instead
    /// of a PostActionScript.
    /// </summary>
    public class CyrorioAlertPostActionScript
    {
        public string General { get; set; }
        public string HighCpuUsage { get; set; }
        public string HighMemoryUsage { get; set; }
        public string NoAntivirus { get; set; }
        public string LowDiskSpace { get; set; }
        public string NotUpdated { get; set; }
        public string WrongSystemTime { get; set; }
        public string SmartNotHealthy { get; set; }
        public string ConnectionLoss { get; set; }
        public string HighTemperature { get; set; }
        public string SoftwareChanges { get; set; }
        public string HardwareChanges { get; set; }
        public string SnmpDevice { get; set; }
        public string ServiceState { get; set; }
    }
}
