/*
 * Configures the high-temperature alert with a default threshold of 80 and a default duration of
 * five minutes. AlertHighTemperatureMin is the threshold minus 5, which is 75 by default, and is
 * left out of JSON.
 */
using System;
using System.Text.Json.Serialization;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    public class HighTemperatureNotification : CyrorioAlertNotificationBase
    {
        private static readonly AlertType[] AlertTypes = new[] { AlertType.HighTemperature };

        public double AlertHighTemperature { get; set; } = 80;
        public TimeSpan Duration { get; set; } = new TimeSpan(0, 0, 5, 0);

        [JsonIgnore]
        public double AlertHighTemperatureMin => AlertHighTemperature - 5;

        public override AlertType[] GetAlertTypes() => AlertTypes;
    }
}
