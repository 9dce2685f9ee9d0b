/*
 * Key and data pair for one WMI query; JSON names match property names.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands.Snmp;

#pragma warning disable CS8618

public class DiscoverySnmpDevicesWmiQuery
{
    public string Key { get; set; }
    public string Data { get; set; }
}

#pragma warning restore CS8618
