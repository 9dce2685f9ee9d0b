/*
 * IP scan request made of string start/end address ranges, a search GUID and a shared timeout
 * defaulting to 5000 ms.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class ScanIpAddressesRequestData
{
    /// <summary>
    /// Each instance gets a fresh GUID; during deserialization a search_guid from the JSON replaces
    /// it, and an explicit null clears it.
    /// </summary>
    [JsonProperty("search_guid")]
    public Guid? SearchGuid { get; set; } = Guid.NewGuid();
    public ScanIpAddressesOptions[] Options { get; set; }
    public int TimeoutMs { get; set; } = 5000;
        
    /// <summary>
    /// Bounds stay strings; nothing here parses them or checks that the start comes before the end.
    /// </summary>
    public class ScanIpAddressesOptions
    {
        [JsonProperty("start_address")]
        public string StartAddress { get; set; }
        [JsonProperty("end_address")]
        public string EndAddress { get; set; }
    }
}
