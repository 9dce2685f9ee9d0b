/*
 * Request payload for reading data from one SNMP device. It names the device by GUID and endpoint
 * and carries its auth data as raw JSON. It lists the OIDs to read, or sets the AllData flag, and
 * has an optional subadmin id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYRORIO.Agent.Models.Commands.Snmp.Interfaces;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class GetSnmpDeviceOidsRequestClientData : ISnmpDeviceClientData
{
    [JsonProperty("snmp_device_guid")]
    public Guid SnmpDeviceGuid { get; set; }
    public string Endpoint { get; set; }
    [JsonProperty("snmp_auth_data")]
    public JObject SnmpAuthData { get; set; }
    public bool AllData { get; set; }
    /// <summary>
    /// Stays 5000 ms when the JSON omits it, because Newtonsoft keeps the initializer's value for
    /// absent members.
    /// </summary>
    public int TimeoutMs { get; set; } = 5000;
    public string[] Oids { get; set; }
    [JsonProperty("subadmin_id")]
    public Guid? SubadminId { get; set; }
}
