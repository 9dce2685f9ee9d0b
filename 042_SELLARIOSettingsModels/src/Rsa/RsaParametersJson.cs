/*
 * RSA key parts as strings under the JSON names given in each attribute. Every part is left out of
 * the output when null, so a key that has only Exponent and Modulus set is written with just those
 * two plus any padding. LastModified comes from the base class without such a rule.
 */
using Newtonsoft.Json;

namespace SELLARIO.Settings.Models.Rsa
{
    public class RsaParametersJson : RsaParametersJsonBase
    {
        /// <summary>
        /// This name is lowercase, unlike the other RSA members in this class.
        /// </summary>
        [JsonProperty("padding", NullValueHandling = NullValueHandling.Ignore)]
        public string Padding { get; set; }
        [JsonProperty("Exponent", NullValueHandling = NullValueHandling.Ignore)]
        public string Exponent { get; set; }
        [JsonProperty("Modulus", NullValueHandling = NullValueHandling.Ignore)]
        public string Modulus { get; set; }
        [JsonProperty("P", NullValueHandling = NullValueHandling.Ignore)]
        public string P { get; set; }
        [JsonProperty("Q", NullValueHandling = NullValueHandling.Ignore)]
        public string Q { get; set; }
        [JsonProperty("DP", NullValueHandling = NullValueHandling.Ignore)]
        public string DP { get; set; }
        [JsonProperty("DQ", NullValueHandling = NullValueHandling.Ignore)]
        public string DQ { get; set; }
        [JsonProperty("InverseQ", NullValueHandling = NullValueHandling.Ignore)]
        public string InverseQ { get; set; }
        [JsonProperty("D", NullValueHandling = NullValueHandling.Ignore)]
        public string D { get; set; }
    }
}
