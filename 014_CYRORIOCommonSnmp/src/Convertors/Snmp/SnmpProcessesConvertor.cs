/*
 * Builds a list of running processes from a flat set of SNMP variables. The Data of each variable
 * under the index column gives the row index used to fetch that row's name and status columns
 * through the base-class helpers. Each row becomes an item, the items are sorted by name, and the
 * parent property reports how many there are. Raw output adds per-row values under OIDs relative
 * to a header root.
 */
using System.Collections.Generic;
using System.Linq;
using CYRORIO.Common.Snmp.Convertors.Snmp.Enums;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpProcessesConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            var itemVariables = new List<SnmpDeviceHumanProperty.ItemData>();
            var context = variables.ToDictionary(x => x.Id, x => x);

            // The trailing dot limits matches to the index column itself, so a column such as
            // ...1.10 is not matched.
            var oids = context.Where(x => x.Key.StartsWith("1.3.6.1.2.1.25.4.2.1.1.")).ToArray();
            foreach (var oid in oids)
            {
                // The index comes from the variable's Data, not its OID, so Data "412" makes the
                // status lookup use 1.3.6.1.2.1.25.4.2.1.7.412.
                var itemIndex = oid.Value.Data;
                GetStringValue($"1.3.6.1.2.1.25.4.2.1.2.{itemIndex}", context, out var name, out var nameVariable);
                GetEnumValue<HrSWRunStatusEnum>($"1.3.6.1.2.1.25.4.2.1.7.{itemIndex}", context, out var status, out var statusVariable);

                var itemData = new SnmpDeviceHumanProperty.ItemData
                {
                    Name = name,
                    Value = status
                };

                if (includeRaw)
                {
                    itemData.RawData = new[]
                    {
                        new SnmpDeviceHumanProperty.RawValue
                        {
                            // Root, a dot and "1.2.412" rebuild the name column OID used above.
                            Oid = $"1.2.{itemIndex}",
                            Value = name
                        },
                        new SnmpDeviceHumanProperty.RawValue
                        {
                            Oid = $"1.7.{itemIndex}",
                            Value = statusVariable?.Data
                        }
                    };
                }

                itemVariables.Add(itemData);
            }

            // Items are ordered by Name, and the count covers every matched index row.
            var result = new SnmpDeviceHumanProperty
            {
                Name = propertyName,
                Value = $"{itemVariables.Count} items",
                Items = itemVariables.OrderBy(x => x.Name).ToArray()
            };
            if (includeRaw)
            {
                result.RawHeader = new SnmpDeviceHumanProperty.RawHeaderData
                {
                    Root = "1.3.6.1.2.1.25.4.2",
                    Headers = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"1.2", "name"},
                        {"1.7", "status"}
                    }
                };
            }

            return new[]
            {
                result
            };
        }
    }
}
