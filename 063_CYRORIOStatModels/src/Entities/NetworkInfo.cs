/*
 * Holds a host's addresses: both IP strings must parse as IPv4 or IPv6 for the ip field type, and
 * the MAC is a lowercase keyword.
 */
namespace CYRORIO.Stat.Models.Entities
{
    public class NetworkInfo
    {
        [Nest.Ip(Name = "Ip4Address")]
        public string Ip4Address { get; set; }
        [Nest.Ip(Name = "Ip6Address")]
        public string Ip6Address { get; set; }
        [Nest.PropertyName("MacAddress")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string MacAddress { get; set; }
    }
}
