using System;
using System.Text.Json.Serialization;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    public class HighResourceUsageForProcessNotification
    {
        public string ProcessName { get; set; }
        /// <summary>
        /// Percentage as a whole number, eg. 50 = 50%. The alert tolerance will be take away from this amount to calculate
        /// the minimum percentage. eg. 50 - 5 = 45% where the tolerance is 5.
        /// </summary>
        public double AlertPercent { get; set; }
        /// <summary>
        /// Derived on every read, so it is left out of JSON and always equals AlertPercent less
        /// five, e.g. 50 gives 45.
        /// </summary>
        [JsonIgnore]
        public double AlertPercentMin => AlertPercent - 5;

        public bool ProcessNameMatches(string template)
        {
            // Throws if ProcessName is null; matching ignores case under the current culture.
            return ProcessName.Equals(template, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
