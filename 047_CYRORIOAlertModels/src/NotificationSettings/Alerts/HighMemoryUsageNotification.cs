using System;
using System.Text.Json.Serialization;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    public class HighMemoryUsageNotification : CyrorioAlertNotificationBase
    {
        public List<HighResourceUsageForProcessNotification> SelectedProcesses { get; set; }
        /// <summary>
        /// Computed from AlertPercent and not serialized. With the default of 90 this gives 70.
        /// </summary>
        [JsonIgnore]
        public double WarningPercent => AlertPercent - 20;
        /// <summary>
        /// Computed from AlertPercent and not serialized. With the default of 90 this gives 85.
        /// </summary>
        [JsonIgnore]
        public double AlertPercentMin => AlertPercent - 5;

        /// <summary>
        /// One static array shared by all instances and returned by reference from GetAlertTypes.
        /// </summary>
        private static readonly AlertType[] AlertTypes = new[] { AlertType.HighMemoryUsage };

        /// <summary>
        /// If the Memory usage is higher than this threshold, it will trigger an alert. Percentage.
        /// </summary>
        public double AlertPercent { get; set; } = 90;

        /// <summary>
        /// How long will the high usage be suspended before alerting
        /// </summary>
        public TimeSpan Duration { get; set; } = new TimeSpan(0, 0, 5, 0);

        /// <summary>
        /// Each call returns the same shared array instance.
        /// </summary>
        public override AlertType[] GetAlertTypes() => AlertTypes;
    }
}
