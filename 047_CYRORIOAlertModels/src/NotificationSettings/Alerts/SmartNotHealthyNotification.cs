using System;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    /// <summary>
    /// Alert settings for S.M.A.R.T. disk health.
    /// </summary>
    public class SmartNotHealthyNotification : CyrorioAlertNotificationBase
    {
        private static readonly AlertType[] AlertTypes = new[] { AlertType.SmartNotHealthy };
        /// <summary>
        /// The S.M.A.R.T monitoring will suspend the alert for this amount of time.
        /// </summary>
        public TimeSpan Duration { get; set; } = new TimeSpan(0, 0, 5, 0);

        public override AlertType[] GetAlertTypes() => AlertTypes;
    }
}
