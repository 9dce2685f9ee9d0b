/*
 * Batch login request in which each device has a GUID and raw JSON auth data but no endpoint.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class LoginSnmpDeviceRequestData
{
    public LoginSnmpDeviceData[] Devices { get; set; }
    public int TimeoutMs { get; set; } = 5000;

    public class LoginSnmpDeviceData
    {
        [JsonProperty("snmp_device_guid")]
        public Guid SnmpDeviceGuid { get; set; }
        /// <summary>
        /// Kept as untyped JSON, so its fields are not checked by this type.
        /// </summary>
        [JsonProperty("snmp_auth_data")]
        public JObject SnmpAuthData { get; set; }
    }
}
