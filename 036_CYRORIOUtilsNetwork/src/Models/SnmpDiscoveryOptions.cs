/*
 * Discovery options that query through a broadcast endpoint, printed with the credentials' own
 * ToString text.
 */
using Newtonsoft.Json;

namespace CYRORIO.Utils.Network.Models
{
    public class SnmpDiscoveryOptions : SnmpDiscoveryOptionsBase
    {
        [JsonProperty("broadcast_endpoint")]
        public string BroadcastEndpoint { get; set; }

        public override string ToString()
        {
            return $"BroadcastEndpoint={BroadcastEndpoint} SnmpAuthData={SnmpAuthData}";
        }
    }
}
