/*
 * Holds what was learned about one SNMP endpoint: the raw variables read from it and the discovery
 * options that reached it. The object ID, name, description and uptime properties each look up a
 * standard system OID through GetVariable. They stay null until Variables holds a matching entry.
 */
using Lextm.SharpSnmpLib;
using Newtonsoft.Json;
using CYRORIO.Utils.Network.Extensions;
using System;
using System.Linq;

namespace CYRORIO.Utils.Network.Models
{
    public class SnmpDevice
    {
        public string Endpoint { get; set; }
        public SnmpVariable[] Variables { get; set; } = Array.Empty<SnmpVariable>();

        [JsonProperty("discovery_options")]
        public SnmpDiscoveryOptionsBase[] DiscoveryOptions { get; set; } = Array.Empty<SnmpDiscoveryOptionsBase>();

        [JsonProperty("object_id")]
        public string ObjectId
        {
            get => GetVariable(Oids.SysObjectID)?.Data;
        }

        public string Name
        {
            get => GetVariable(Oids.SysName)?.Data;
        }

        public string Description
        {
            get => GetVariable(Oids.SysDescr)?.Data;
        }

        public string Uptime
        {
            get
            {
                var uptimeSnmp = GetVariable(Oids.SysUpTime);

                if (uptimeSnmp == null)
                {
                    return null;
                }

                // The uptime text must parse as a TimeSpan, such as "1.02:03:04", and is returned
                // in TimeSpan's own format. Any parse failure gives null.
                try
                {
                    return $"{TimeSpan.Parse(uptimeSnmp.Data)}";
                }
                catch
                {
                    // We only care if we can parse the uptime, nothing else. Force it to null.
                }

                return null;
            }
        }

        [JsonProperty("actual_discovery_options")]
        public SnmpDiscoveryOptionsBase ActualDiscoveryOptions
        {
            get
            {
                if (DiscoveryOptions == null)
                {
                    return null;
                }

                // Picks the option whose credentials carry the highest VersionCode, so a V3 entry
                // wins over a V2 one. OrderBy is stable, so among equal versions the last one in
                // the array is taken.
                return DiscoveryOptions
                    .OrderBy(x => x.SnmpAuthData.Version)
                    .LastOrDefault();
            }
        }

        public SnmpVariable GetVariable(string id)
        {
            if (Variables == null || Variables.Length == 0)
            {
                return null;
            }

            // Returns the first variable whose Id matches exactly, and any later duplicates are
            // ignored.
            return Variables.FirstOrDefault(x => x.Id == id);
        }

        public override string ToString()
        {
            // Without discovery options, the text lists only the endpoint and the variables.
            if (DiscoveryOptions == null)
            {
                return $"{Endpoint} Variables=[{string.Join(",", Variables.Select(x => x.ToString()))}]";
            }

            return $"{Endpoint} Variables=[[{string.Join(",", Variables.Select(x => x.ToString()))}] DiscoveryOptions=[{string.Join(",", DiscoveryOptions.Select(x => x.ToString()))}]";
        }
    }
}
