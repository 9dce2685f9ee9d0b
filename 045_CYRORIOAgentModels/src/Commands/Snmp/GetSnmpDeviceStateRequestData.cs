/*
 * Batch state request naming devices by GUID alone; unlike the client variant it has no endpoint,
 * auth data or subadmin id.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class GetSnmpDeviceStateRequestData
{
    public GetSnmpDeviceStateData[] Devices { get; set; }
    public int TimeoutMs { get; set; } = 5000;

    public class GetSnmpDeviceStateData
    {
        [JsonProperty("snmp_device_guid")]
        public Guid SnmpDeviceGuid { get; set; }
    }
}
