using System;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    public class WrongSystemTimeNotification : CyrorioAlertNotificationBase
    {
        /// <summary>
        /// The maximum amount of time the system time can be offset from the CYRORIO and internet source for the Instance, before an alert is triggered.
        /// </summary>
        public TimeSpan AlertWrongSystemTimeDifference { get; set; } = new TimeSpan(0, 0, 5, 0);
        /// <summary>
        /// How long will the wrong system time be suspended before alerting.
        /// </summary>
        public TimeSpan Duration { get; set; } = new TimeSpan(0, 0, 5, 0);

        /// <summary>
        /// One static array shared by all instances and returned by reference from GetAlertTypes.
        /// </summary>
        private static readonly AlertType[] AlertTypes = new[] { AlertType.WrongSystemTime };

        public override AlertType[] GetAlertTypes() => AlertTypes;
    }
}
