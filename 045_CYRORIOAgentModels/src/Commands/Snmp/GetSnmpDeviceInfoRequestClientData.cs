/*
 * Request for SNMP device information: devices with GUID, endpoint and auth data, a flag for all
 * data, chosen OIDs and an optional subadmin id.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYRORIO.Agent.Models.Commands.Snmp.Interfaces;

namespace CYRORIO.Agent.Models.Commands.Snmp;

#pragma warning disable CS8618

public class GetSnmpDeviceInfoRequestClientData
{
    public GetSnmpDeviceInfoClientData[] Devices { get; set; }
    
    public bool AllData { get; set; }
    
    public string[] Oids { get; set; }

    /// <summary>
    /// Defaults to 5000 ms when JSON omits it.
    /// </summary>
    public int TimeoutMs { get; set; } = 5000;
    
    [JsonProperty("subadmin_id")]
    public Guid? SubadminId { get; set; }

    public class GetSnmpDeviceInfoClientData : ISnmpDeviceClientData
    {
        /// <summary>
        /// Non-nullable, so a missing "snmp_device_guid" leaves Guid.Empty.
        /// </summary>
        [JsonProperty("snmp_device_guid")]
        public Guid SnmpDeviceGuid { get; set; }
        public string Endpoint { get; set; }
        
        [JsonProperty("snmp_auth_data")]
        public JObject SnmpAuthData { get; set; }
    }
}

#pragma warning restore CS8618
