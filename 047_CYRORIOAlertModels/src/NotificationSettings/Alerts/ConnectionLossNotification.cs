using System;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    public class ConnectionLossNotification : CyrorioAlertNotificationBase
    {
        /// <summary>
        /// Backed by int, so Servers is 0 and All is 1. Reordering the members changes the stored
        /// values.
        /// </summary>
        public enum PlatformType : int
        {
            /// <summary>
            /// Only check for servers.
            /// </summary>
            Servers,
            /// <summary>
            /// Check for all platforms.
            /// </summary>
            All
        }

        /// <summary>
        /// Held in one static array and returned by every call, so callers must not modify it.
        /// </summary>
        private static readonly AlertType[] AlertTypes = new[] { AlertType.ConnectionLoss };

        /// <summary>
        /// How long does connectivity need to be suspended?
        /// </summary>
        public TimeSpan Duration { get; set; } = new TimeSpan(0, 0, 20, 0);

        /// <summary>
        /// Defaults to servers only; connection loss on other platforms is checked only when this
        /// is set to All.
        /// </summary>
        public PlatformType NotifyToPlatform { get; set; } = PlatformType.Servers;

        /// <summary>
        /// If enabled, will notify back when connection is restored.
        /// </summary>
        public bool NotifyOnRestore { get; set; } = false;

        /// <summary>
        /// Each call returns the same shared array instance.
        /// </summary>
        public override AlertType[] GetAlertTypes() => AlertTypes;
    }
}
