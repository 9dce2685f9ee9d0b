/*
 * Per-device result holding the GUID, endpoint, online and unauthorized flags, uptime and the SNMP
 * variables read.
 */
using Newtonsoft.Json;
using System;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class SnmpDeviceInfoData
{
    [JsonProperty("snmp_device_guid")]
    public Guid SnmpDeviceGuid { get; set; }
    public string Endpoint { get; set; }
    public bool Online { get; set; }
    public bool Unauthorized { get; set; }
    /// <summary>
    /// Kept as a string, so its format is whatever the producer writes.
    /// </summary>
    public string Uptime { get; set; }
    public SnmpVariable[] Variables { get; set; }
}
