/*
 * An SNMP device alert whose detail has no properties, so it serializes as an empty JSON object.
 */
using CYRORIO.Alert.Models.Base;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertSnmpDevice : LiveAlertDetailBase<AlertSnmpDevice.DetailData>
    {
        public class DetailData
        {
        }
    }
}
