/*
 * Settings type for SNMP device alerts; holds only inherited Enabled.
 */
namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    public class SnmpDevice : ConnectWiseAlertSettingsBase
    {
    }
}
