/*
 * Device info request whose devices carry only a GUID, with no endpoint or auth data, plus
 * all-data flag, OIDs and 5000 ms default timeout.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands.Snmp;

#pragma warning disable CS8618

public class GetSnmpDeviceInfoRequestData
{
    public GetSnmpDeviceInfoData[] Devices { get; set; }
    
    public bool AllData { get; set; }
    
    public string[] Oids { get; set; }

    public int TimeoutMs { get; set; } = 5000;

    public class GetSnmpDeviceInfoData
    {
        [JsonProperty("snmp_device_guid")]
        public Guid SnmpDeviceGuid { get; set; }
    }
}

#pragma warning restore CS8618
