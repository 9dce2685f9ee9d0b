using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    /// <summary>
    /// The threshold and derived values match the usage alerts, but here they are read against free
    /// disk space.
    /// </summary>
    public class LowDiskSpaceNotification : CyrorioAlertNotificationBase
    {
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

        private static readonly AlertType[] AlertTypes = new[] { AlertType.LowDiskSpace };

        /// <summary>
        /// If the Hard Drives free space is lower than this threshold, it will trigger an alert. The value is a Percentage (0-100).
        /// </summary>
        public double AlertPercent { get; set; } = 90;
        /// <summary>
        /// How long will the low Disk Space be suspended before alerting
        /// </summary>
        public TimeSpan Duration { get; set; } = new TimeSpan(0, 0, 5, 0);
        /// <summary>
        /// Exclude specific Disk Partition Labels from being checked.
        /// </summary>
        public List<string> ExcludedVolumeLabels { get; set; } = new List<string>();

        /// <summary>
        /// Mount points excluded from the check. Empty by default, so nothing is excluded.
        /// </summary>
        public List<string> ExcludedMountPoints { get; set; } = new List<string>();
        /// <summary>
        /// Exclude the boot volume/disk (usually C:\) from the alerts
        /// </summary>
        public bool ExcludeBootVolume { get; set; } = false;
        /// <summary>
        /// Exclude removable volumes/disks (USB, CD\DVD) from the alerts.
        /// </summary>
        public bool ExcludeRemovableDisks { get; set; } = false;

        /// <summary>
        /// Each call returns the same shared array instance.
        /// </summary>
        public override AlertType[] GetAlertTypes() => AlertTypes;
    }
}
