/*
 * Adds WMI queries and an optional subadmin id to the inherited SNMP scan request.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class ScanSnmpDevicesRequestClientData : ScanSnmpDevicesRequestData
{
    [JsonProperty("wmi_queries")]
    public DiscoverySnmpDevicesWmiQuery[] WmiQueries { get; set; }

    [JsonProperty("subadmin_id")]
    public Guid? SubadminId { get; set; }
}
