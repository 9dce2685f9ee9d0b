/*
 * Names one SNMP device by GUID only, with OIDs or AllData, and no endpoint or auth data.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class GetSnmpDeviceOidsRequestData
{
    [JsonProperty("snmp_device_guid")]
    public Guid SnmpDeviceGuid { get; set; }
    public bool AllData { get; set; }
    public string[] Oids { get; set; }
    /// <summary>
    /// Defaults to 60000 ms, twelve times the client variant's 5000 ms.
    /// </summary>
    public int TimeoutMs { get; set; } = 60000;
}
