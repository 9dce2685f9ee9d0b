/*
 * SNMP discovery request made of address ranges, each with its own port and raw JSON auth data. It
 * also carries shared OIDs, WMI credentials and a timeout defaulting to 5000 ms.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class ScanSnmpDevicesRequestData
{
    /// <summary>
    /// A fresh GUID per instance unless the JSON supplies search_guid.
    /// </summary>
    [JsonProperty("search_guid")]
    public Guid? SearchGuid { get; set; } = Guid.NewGuid();
    public ScanSnmpDevicesOptions[] Options { get; set; }
    public string[] Oids { get; set; }
    [JsonProperty("wmi_user_name")]
    public string WmiUserName { get; set; }
    [JsonProperty("wmi_password")]
    public string WmiPassword { get; set; }
    public int TimeoutMs { get; set; } = 5000;

    public class ScanSnmpDevicesOptions
    {
        [JsonProperty("start_address")]
        public string StartAddress { get; set; }
        [JsonProperty("end_address")]
        public string EndAddress { get; set; }
        /// <summary>
        /// Stays 161, the standard SNMP agent port, when a range omits Port.
        /// </summary>
        public int Port { get; set; } = 161;
        [JsonProperty("snmp_auth_data")]
        public JObject SnmpAuthData { get; set; }
    }
}
