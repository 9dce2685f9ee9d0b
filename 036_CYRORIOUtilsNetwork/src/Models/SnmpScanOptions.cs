/*
 * Discovery options that scan an address range from the start address to the end address on one
 * port. The port defaults to 161, the standard SNMP agent port.
 */
using Newtonsoft.Json;

namespace CYRORIO.Utils.Network.Models
{
    public class SnmpScanOptions : SnmpDiscoveryOptionsBase
    {
        [JsonProperty("start_address")]
        public string StartAddress { get; set; }

        [JsonProperty("end_address")]
        public string EndAddress { get; set; }

        public int Port { get; set; } = 161;

        public override string ToString()
        {
            return $"StartAddress={StartAddress} EndAddress={EndAddress} Port={Port} SnmpAuthData={SnmpAuthData} SnmpAuthData={SnmpAuthData}";
        }
    }
}
