using System;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    public class NotUpdatedNotification : CyrorioAlertNotificationBase
    {
        /// <summary>
        /// One static array shared by all instances and returned by reference from GetAlertTypes.
        /// </summary>
        private static readonly AlertType[] AlertTypes = new[] { AlertType.NotUpdated };
        /// <summary>
        /// If a Hotfix or Patch has been missing for longer than this period of time, it will trigger an alert.
        /// </summary>
        public TimeSpan Duration { get; set; } = new TimeSpan(0, 0, 5, 0);

        public override AlertType[] GetAlertTypes() => AlertTypes;
    }
}
