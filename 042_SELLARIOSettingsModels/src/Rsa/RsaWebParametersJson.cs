/*
 * RSA key parts under the lowercase member names of the JSON Web Key RSA format: alg, e, n, d, dp,
 * dq, p, q and qi. Each part is omitted from the output when null, so a public key serializes with
 * only the parts that are set, such as e and n.
 */
using Newtonsoft.Json;

namespace SELLARIO.Settings.Models.Rsa
{
    public class RsaWebParametersJson : RsaParametersJsonBase
    {
        [JsonProperty("alg", NullValueHandling = NullValueHandling.Ignore)]
        public string Alg { get; set; }
        [JsonProperty("e", NullValueHandling = NullValueHandling.Ignore)]
        public string E { get; set; }
        [JsonProperty("n", NullValueHandling = NullValueHandling.Ignore)]
        public string N { get; set; }
        [JsonProperty("d", NullValueHandling = NullValueHandling.Ignore)]
        public string D { get; set; }
        [JsonProperty("dp", NullValueHandling = NullValueHandling.Ignore)]
        public string DP { get; set; }
        [JsonProperty("dq", NullValueHandling = NullValueHandling.Ignore)]
        public string DQ { get; set; }
        [JsonProperty("p", NullValueHandling = NullValueHandling.Ignore)]
        public string P { get; set; }
        [JsonProperty("q", NullValueHandling = NullValueHandling.Ignore)]
        public string Q { get; set; }
        [JsonProperty("qi", NullValueHandling = NullValueHandling.Ignore)]
        public string Qi { get; set; }
    }
}
