/*
 * Settings type for connection loss alerts, holding only inherited Enabled.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class ConnectionLoss : ConnectWiseAlertSettingsBase
    {
    }
}
