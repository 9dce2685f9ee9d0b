/*
 * Collapses the variables of an SNMP query into one human-readable property whose value is their
 * Data joined by commas. When raw output is requested, it also keeps each variable's Id and Data
 * as raw rows.
 */
using System.Linq;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpJoinConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            // An empty input yields an empty array rather than a property with a blank value.
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            // Data values "a" and "b" give the Value "a, b", and a single variable gives its Data
            // unchanged.
            var result = new SnmpDeviceHumanProperty
            {
                Name = propertyName, Value = string.Join(", ", variables.Select(x => x.Data)) ?? ""
            };

            if (includeRaw)
            {
                result.RawHeader = new SnmpDeviceHumanProperty.RawHeaderData
                {
                    Root = string.Empty,
                    Headers = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {string.Empty, "value"}
                    }
                };
                result.RawData = variables.Select(x => new SnmpDeviceHumanProperty.RawValue
                {
                    Oid = x.Id,
                    Value = x.Data
                }).ToArray();
            }

            return new[]
            {
                result
            };
        }
    }
}
