/*
 * Settings type for SMART health alerts; holds only inherited Enabled.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class SmartNotHealthy : ConnectWiseAlertSettingsBase
    {
    }
}
