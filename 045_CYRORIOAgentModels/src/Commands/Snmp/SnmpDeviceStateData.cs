/*
 * Device status holding the same fields as SnmpDeviceInfoData, minus its Variables array.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class SnmpDeviceStateData
{
    [JsonProperty("snmp_device_guid")]
    public Guid SnmpDeviceGuid { get; set; }
    public string Endpoint { get; set; }
    public bool Online { get; set; }
    public bool Unauthorized { get; set; }
    public string Uptime { get; set; }
}
