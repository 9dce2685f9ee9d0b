using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    public class ServiceStateNotification : CyrorioAlertNotificationBase
    {
        /// <summary>
        /// One static array shared by all instances and returned by reference from GetAlertTypes.
        /// </summary>
        private static readonly AlertType[] AlertTypes = new[] { AlertType.ServiceState };
        /// <summary>
        /// Required, but it starts as an empty list, so an instance with no services listed still
        /// passes this check.
        /// </summary>
        [Required]
        public List<ServiceFilterItem> IncludeServices { get; set; } = new List<ServiceFilterItem>();

        /// <summary>
        /// If a specific service has been stopped for longer than this period of time, it will trigger an alert.
        /// </summary>
        public TimeSpan Duration { get; set; } = new TimeSpan(0, 0, 5, 0);

        public override AlertType[] GetAlertTypes() => AlertTypes;

        /// <summary>
        /// One monitored service. Stop, FailedStart and FailedRestart pick which of its conditions
        /// raise an alert.
        /// </summary>
        public class ServiceFilterItem
        {
            /// <summary>
            /// The exact internal name of the service.
            /// </summary>
            [Required]
            public string ServiceName { get; set; }
            /// <summary>
            /// The display name of the service, as shown on the services console.
            /// </summary>
            [Required]
            public string ServiceDisplayName { get; set; }
            /// <summary>
            /// The service has been stopped for more than X minutes.
            /// </summary>
            [Required]
            public bool Stop { get; set; }
            /// <summary>
            /// The service has failed to start several times after a computer restart.
            /// </summary>
            public bool FailedStart { get; set; }
            /// <summary>
            /// Service restart has been attempted several times but failed.
            /// </summary>
            [Required]
            public bool FailedRestart { get; set; }
        }
    }
}
