/*
 * Settings type for service state alerts; holds only inherited Enabled.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class ServiceState : ConnectWiseAlertSettingsBase
    {
    }
}
