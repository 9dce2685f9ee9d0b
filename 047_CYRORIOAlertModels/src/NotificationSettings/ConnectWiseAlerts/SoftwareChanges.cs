/*
 * Settings type for software change alerts; holds only inherited Enabled.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class SoftwareChanges : ConnectWiseAlertSettingsBase
    {
    }
}
