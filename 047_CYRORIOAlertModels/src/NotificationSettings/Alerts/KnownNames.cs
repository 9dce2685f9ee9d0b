namespace CYRORIO.Alert.Models.NotificationSettings.Alerts
{
    /// <summary>
    /// Default hardware exclusions; matched as case-insensitive substrings of the PnP class, name and device id.
    /// </summary>
    public static class KnownClassName
    {
        public const string Bluetooth = nameof(Bluetooth), Battery = nameof(Battery), Mouse = nameof(Mouse),
            MTD = nameof(MTD), Net = nameof(Net), Sda = nameof(Sda), USB = nameof(USB), USBDevice = nameof(USBDevice),
            USBHub = nameof(USBHub), USBController = nameof(USBController), HID = nameof(HID), Keyboard = nameof(Keyboard),
            InfinfbandController = nameof(InfinfbandController), Infiniband = nameof(Infiniband), CDROM = nameof(CDROM),
            DiskDrive = nameof(DiskDrive), Image = nameof(Image), AudioEndpoint = nameof(AudioEndpoint),
            XNAComposite = nameof(XNAComposite), WPD = nameof(WPD);
    }

    public static class KnownDeviceName
    {
        public const string WAN = nameof(WAN), RDP = nameof(RDP), Modem = nameof(Modem), T1 = nameof(T1), NdisWan = nameof(NdisWan);
    }

    public static class KnownPNPDeviceId
    {
        public const string S3Trio = nameof(S3Trio), Shadow = nameof(Shadow), Backlight = nameof(Backlight), AudigySe = nameof(AudigySe);
    }
}
