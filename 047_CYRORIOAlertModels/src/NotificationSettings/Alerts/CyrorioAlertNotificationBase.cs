namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    /// <summary>
    /// Base for per-alert settings. Alerts stay disabled until Enabled is set, and each subclass
    /// names the alert types it governs.
    /// </summary>
    public abstract class CyrorioAlertNotificationBase
    {

        /// <summary>
        /// If true, the alert will be enabled. If false, the alert will be disabled.
        /// </summary>
        public bool Enabled { get; set; } = false;

        /// <summary>
        /// Returns the alert types this setting applies to; one setting can cover more than one
        /// type.
        /// </summary>
        public abstract AlertType[] GetAlertTypes();
    }
}
