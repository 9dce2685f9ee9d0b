/*
 * GetAlertTypes reports both NoAntivirus and AntivirusActivity, so one Enabled flag and one
 * Duration, 15 minutes by default, cover both alert types.
 */
using System;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    public class NoAntivirusNotification : CyrorioAlertNotificationBase
    {
        private static readonly AlertType[] AlertTypes = new[] { AlertType.NoAntivirus, AlertType.AntivirusActivity };

        /// <summary>
        /// Time before the NoAntivirus alert is triggered.
        /// </summary>
        public TimeSpan Duration { get; set; } = new TimeSpan(0, 0, 15, 0);

        public override AlertType[] GetAlertTypes() => AlertTypes;
    }
}
