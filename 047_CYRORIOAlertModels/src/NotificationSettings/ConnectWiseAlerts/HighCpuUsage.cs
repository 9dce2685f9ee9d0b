/*
 * Settings type for high CPU usage alerts; only inherited Enabled.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class HighCpuUsage : ConnectWiseAlertSettingsBase
    {
    }
}
