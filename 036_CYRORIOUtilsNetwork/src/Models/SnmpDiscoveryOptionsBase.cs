/*
 * Common base for discovery settings that carry SNMP credentials. Instances are ordered by their
 * string forms, so subclasses sort by whatever their ToString prints.
 */
using Newtonsoft.Json;
using System;

namespace CYRORIO.Utils.Network.Models
{
    public abstract class SnmpDiscoveryOptionsBase : IComparable<SnmpDiscoveryOptionsBase>
    {
        [JsonProperty("snmp_auth_data")]
        public SnmpAuthDataBase SnmpAuthData { get; set; }

        public virtual int CompareTo(SnmpDiscoveryOptionsBase other)
        {
            return ToString().CompareTo(other?.ToString());
        }
    }
}
