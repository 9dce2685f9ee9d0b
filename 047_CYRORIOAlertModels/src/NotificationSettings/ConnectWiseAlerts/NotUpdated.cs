/*
 * Settings type for not-updated alerts; holds only inherited Enabled.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class NotUpdated : ConnectWiseAlertSettingsBase
    {
    }
}
