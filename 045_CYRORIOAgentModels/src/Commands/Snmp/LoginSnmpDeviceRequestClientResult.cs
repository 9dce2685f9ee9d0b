/*
 * Login result listing devices by GUID and endpoint, alongside the inherited error fields.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class LoginSnmpDeviceRequestClientResult : ErrorResponseData
{
    /// <summary>
    /// Null after deserialization if the JSON lacks this member, since nothing initializes it.
    /// </summary>
    public LoginSnmpDeviceClientResult[] Endpoints { get; set; }

    public class LoginSnmpDeviceClientResult
    {
        [JsonProperty("snmp_device_guid")]
        public Guid SnmpDeviceGuid { get; set; }
        public string Endpoint { get; set; }
    }
}
