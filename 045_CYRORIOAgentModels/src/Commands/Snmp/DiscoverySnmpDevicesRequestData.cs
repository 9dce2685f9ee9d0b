/*
 * SNMP discovery request: per-port options with auth data, OIDs to read, WMI credentials and a
 * 5000 ms default interval; Options, Oids and IntervalMs keep their property names in JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYRORIO.Agent.Models.Commands.Snmp;

#pragma warning disable CS8618

public class DiscoverySnmpDevicesRequestData
{
    [JsonProperty("search_guid")]
    public Guid? SearchGuid { get; set; } = Guid.NewGuid();
    
    public DiscoverySnmpDevicesOptions[] Options { get; set; }
    
    public string[] Oids { get; set; }
    
    [JsonProperty("wmi_user_name")]
    public string WmiUserName { get; set; }
    
    [JsonProperty("wmi_password")]
    public string WmiPassword { get; set; }

    public int IntervalMs { get; set; } = 5000;

    public class DiscoverySnmpDevicesOptions
    {
        /// <summary>
        /// Defaults to 161.
        /// </summary>
        public int Port { get; set; } = 161;
        
        [JsonProperty("snmp_auth_data")]
        public JObject SnmpAuthData { get; set; }
    }
}

#pragma warning restore CS8618
