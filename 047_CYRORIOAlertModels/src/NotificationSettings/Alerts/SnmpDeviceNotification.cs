/*
 * Configures the SNMP device alert as a Guid array that has no initializer, so Alerts starts null.
 */
using System;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    public class SnmpDeviceNotification : CyrorioAlertNotificationBase
    {
        private static readonly AlertType[] AlertTypes = new[] { AlertType.SnmpDevice };

        public Guid[] Alerts { get; set; }

        public override AlertType[] GetAlertTypes() => AlertTypes;
    }
}
