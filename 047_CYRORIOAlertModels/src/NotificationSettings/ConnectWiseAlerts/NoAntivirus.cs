/*
 * Settings type for missing antivirus alerts; only inherited Enabled.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class NoAntivirus : ConnectWiseAlertSettingsBase
    {
    }
}
