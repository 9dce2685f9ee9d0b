/*
 * Adds a JSON-named context name to SNMP credentials, plus default ordering and text built from
 * the version and the context.
 */
using Newtonsoft.Json;
using System;
namespace CYRORIO.Utils.Network.Models
{
    public abstract class SnmpAuthDataCommon<T> : SnmpAuthDataBase, IComparable<T>
        where T : class
    {
        [JsonProperty("context_name")]
        public string ContextName { get; set; }

        public virtual int CompareTo(T other)
        {
            // Compares string forms; a null other gives a positive result, so nulls sort first.
            return ToString().CompareTo(other?.ToString());
        }

        public override string ToString()
        {
            return $"Version={Version} ContextName={ContextName}";
        }
    }
}
