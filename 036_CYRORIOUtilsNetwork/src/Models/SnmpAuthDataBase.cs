/*
 * Base for SNMP credentials that holds the protocol version, which is serialized to JSON as its
 * enum name rather than a number.
 */
using Lextm.SharpSnmpLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CYRORIO.Utils.Network.Models
{
    public abstract class SnmpAuthDataBase
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public VersionCode Version { get; set; }
    }
}
