/*
 * Settings type for low disk space alerts; only inherited Enabled.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class LowDiskSpace : ConnectWiseAlertSettingsBase
    {
    }
}
