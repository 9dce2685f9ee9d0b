using System.Collections.Generic;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    public class SoftwareChangesNotification : CyrorioAlertNotificationBase
    {
        /// <summary>
        /// Excludes the following names. Support Wildcards.
        /// </summary>
        public List<string> ExcludedNames { get; set; } = new List<string>();
        /// <summary>
        /// Exclude all software from listed vendors.
        /// </summary>
        public List<string> ExcludedVendor { get; set; } = new List<string>();

        /// <summary>
        /// One static array shared by all instances and returned by reference from GetAlertTypes.
        /// </summary>
        private static readonly AlertType[] AlertTypes = new[] { AlertType.SoftwareChanges };

        public override AlertType[] GetAlertTypes() => AlertTypes;
    }
}
