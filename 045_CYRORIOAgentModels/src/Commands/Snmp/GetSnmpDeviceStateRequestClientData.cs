/*
 * Batch state request for several devices that share one timeout (default 5000 ms) and an optional
 * subadmin id. Each device carries its GUID, endpoint and raw JSON auth data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYRORIO.Agent.Models.Commands.Snmp.Interfaces;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class GetSnmpDeviceStateRequestClientData
{
    public GetSnmpDeviceStateClientData[] Devices { get; set; }
    public int TimeoutMs { get; set; } = 5000;
    [JsonProperty("subadmin_id")]
    public Guid? SubadminId { get; set; }

    /// <summary>
    /// Implements ISnmpDeviceClientData, so code written against that interface handles these
    /// entries like the single-device OID request.
    /// </summary>
    public class GetSnmpDeviceStateClientData : ISnmpDeviceClientData
    {
        [JsonProperty("snmp_device_guid")]
        public Guid SnmpDeviceGuid { get; set; }
        public string Endpoint { get; set; }
        [JsonProperty("snmp_auth_data")]
        public JObject SnmpAuthData { get; set; }
    }
}
