/*
 * Settings type for wrong system time alerts; only inherited Enabled.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class WrongSystemTime : ConnectWiseAlertSettingsBase
    {
    }
}
