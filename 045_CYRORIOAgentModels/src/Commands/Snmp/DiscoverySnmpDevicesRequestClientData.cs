/*
 * Extends the SNMP discovery request with WMI queries and an optional subadmin id, under
 * snake_case JSON names.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands.Snmp;


public class DiscoverySnmpDevicesRequestClientData : DiscoverySnmpDevicesRequestData
{
    [JsonProperty("wmi_queries")]
    public DiscoverySnmpDevicesWmiQuery[] WmiQueries { get; set; } = null!;
    
    [JsonProperty("subadmin_id")]
    public Guid? SubadminId { get; set; }
}
