/*
 * Describes SNMP device data mapped to JSON: a device Guid, an endpoint string and auth data.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYRORIO.Agent.Models.Commands.Snmp.Interfaces
{
    public interface ISnmpDeviceClientData
    {
        [JsonProperty("snmp_device_guid")]
        Guid SnmpDeviceGuid { get; set; }
        string Endpoint { get; set; }
        /// <summary>
        /// Auth data stays a raw JSON object, so no type here fixes its fields.
        /// </summary>
        [JsonProperty("snmp_auth_data")]
        JObject SnmpAuthData { get; set; }
    }
}
