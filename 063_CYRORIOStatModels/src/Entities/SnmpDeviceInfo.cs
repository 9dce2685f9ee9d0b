/*
 * Wraps an SNMP device's live alerts in one nested array, tagged with StatType "snmpdevice".
 * Alerts stays null until it is assigned.
 */
using Nest;
using CYRORIO.Stat.Models.Attributes;
using CYRORIO.Stat.Models.Entities.Alerts;

namespace CYRORIO.Stat.Models.Entities
{
    [StatType("snmpdevice",false,false)]
    public class SnmpDeviceInfo
    {
        private LiveAlertInfo[] alerts = default;

        [Nested,PropertyName("Alerts")]
        public LiveAlertInfo[] Alerts { get => alerts; set => alerts = value; }
    }
}
