/*
 * Settings type for hardware change alerts; only the inherited Enabled flag.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class HardwareChanges : ConnectWiseAlertSettingsBase
    {
    }
}
