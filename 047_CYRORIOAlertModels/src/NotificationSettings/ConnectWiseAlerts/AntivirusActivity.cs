/*
 * Settings type for antivirus activity alerts; holds only the inherited Enabled flag.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class AntivirusActivity : ConnectWiseAlertSettingsBase
    {
    }
}
