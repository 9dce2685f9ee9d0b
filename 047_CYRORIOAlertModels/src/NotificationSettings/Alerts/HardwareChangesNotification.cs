using System.Collections.Generic;

namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    public class HardwareChangesNotification : CyrorioAlertNotificationBase
    {
        /// <summary>
        /// One static array shared by all instances and returned by reference from GetAlertTypes.
        /// </summary>
        private static readonly AlertType[] AlertTypes = new[] { AlertType.HardwareChanges };

        /// <summary>
        /// Which classes to exclude; Default to an array of known problematic classes.
        /// </summary>
        public string[] ExcludedPNPClasses { get; set; } = new string[] {
            KnownClassName.Bluetooth, KnownClassName.Battery, KnownClassName.Mouse,
            KnownClassName.MTD, KnownClassName.Net, KnownClassName.Sda,
            KnownClassName.USB, KnownClassName.USBDevice, KnownClassName.USBHub,
            KnownClassName.USBController, KnownClassName.HID, KnownClassName.Keyboard,
            KnownClassName.InfinfbandController, KnownClassName.Infiniband,
            KnownClassName.CDROM, KnownClassName.DiskDrive,
            KnownClassName.Image, KnownClassName.AudioEndpoint, KnownClassName.XNAComposite,
            KnownClassName.WPD
        };

        /// <summary>
        /// Device names to exclude from both the process and the notification
        /// </summary>
        public string[] ExcludedNames { get; set; } = new string[] {
            KnownDeviceName.WAN, KnownDeviceName.RDP,
            KnownDeviceName.Modem, KnownDeviceName.T1, KnownDeviceName.NdisWan
        };

        /// <summary>
        /// Devices to exclude from both the process and the notification
        /// </summary>
        public string[] ExcludedPNPDeviceIDs { get; set; } = new string[]
        {
            KnownPNPDeviceId.S3Trio, KnownPNPDeviceId.Shadow, KnownPNPDeviceId.Backlight, KnownPNPDeviceId.AudigySe
        };

        /// <summary>
        /// Exclude all listed Manufacturers
        /// </summary>
        public List<string> ExcludedManufacturer { get; set; } = new List<string>();

        /// <summary>
        /// Each call returns the same shared array instance.
        /// </summary>
        public override AlertType[] GetAlertTypes() => AlertTypes;
    }
}
