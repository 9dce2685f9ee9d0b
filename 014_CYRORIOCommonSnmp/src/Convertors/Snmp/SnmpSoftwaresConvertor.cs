/*
 * Builds a list of installed software from a flat set of SNMP variables. The Data of each variable
 * under the index column supplies the row index used to look up name, type, date, description and
 * version through the base-class helpers. Each row becomes an item named by its name and version
 * and valued by its description and date. The items are sorted by name, and the parent property
 * reports their count. Raw output adds per-row values whose OIDs, joined to the header root, match
 * the columns queried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRORIO.Common.Snmp.Convertors.Snmp.Enums;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpSoftwaresConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            var itemVariables = new List<SnmpDeviceHumanProperty.ItemData>();
            // Keying by Id allows exact lookups per column; duplicate Ids make ToDictionary throw.
            var context = variables.ToDictionary(x => x.Id, x => x);

            // check for base oid
            var oids = context.Where(x => x.Key.StartsWith("1.3.6.1.2.1.25.6.3.1.1.")).ToArray();
            foreach (var oid in oids)
            {
                // The row index is the index column's Data, so Data "7" sends the version lookup
                // to 1.3.6.1.2.1.25.6.3.1.101.7.
                var itemIndex = oid.Value.Data;
                GetStringValue($"1.3.6.1.2.1.25.6.3.1.2.{itemIndex}", context, out var name, out var nameVariable);
                GetEnumValue<HrSWInstalledType>($"1.3.6.1.2.1.25.6.3.1.4.{itemIndex}", context, out var type, out var typeVariable);
                GetDataTimeValue($"1.3.6.1.2.1.25.6.3.1.5.{itemIndex}", context, out DateTime? date, out var dateVariable);
                GetStringValue($"1.3.6.1.2.1.25.6.3.1.100.{itemIndex}", context, out var description, out var descriptionVariable);
                GetStringValue($"1.3.6.1.2.1.25.6.3.1.101.{itemIndex}", context, out var version, out var versionVariable);

                // Trim drops the separator when a part is missing. Name "app" with a null version
                // gives "app", and a null date leaves only the description.
                var itemData = new SnmpDeviceHumanProperty.ItemData
                {
                    Name = (name + " " + version).Trim(),
                    Value = $"{description} {date}".Trim()
                };

                if (includeRaw)
                {
                    // Type keeps the raw variable Data rather than the enum name. The date is
                    // written with default DateTime formatting and is empty when null.
                    itemData.RawData = new[]
                    {
                        new SnmpDeviceHumanProperty.RawValue
                        {
                            Oid = $"1.2.{itemIndex}",
                            Value = name
                        },
                        new SnmpDeviceHumanProperty.RawValue
                        {
                            Oid = $"1.4.{itemIndex}",
                            Value = typeVariable?.Data
                        },
                        new SnmpDeviceHumanProperty.RawValue
                        {
                            Oid = $"1.5.{itemIndex}",
                            Value = $"{date}"
                        },
                        new SnmpDeviceHumanProperty.RawValue
                        {
                            Oid = $"1.100.{itemIndex}",
                            Value = description
                        },
                        new SnmpDeviceHumanProperty.RawValue
                        {
                            Oid = $"1.101.{itemIndex}",
                            Value = version
                        }
                    };
                }

                itemVariables.Add(itemData);
            }

            var result = new SnmpDeviceHumanProperty
            {
                Name = propertyName,
                Value = $"{itemVariables.Count} items",
                Items = itemVariables.OrderBy(x => x.Name).ToArray()
            };
            if (includeRaw)
            {
                // Each key plus the row index equals a raw row's Oid, so "1.101" with index 7
                // gives "1.101.7".
                result.RawHeader = new SnmpDeviceHumanProperty.RawHeaderData
                {
                    Root = "1.3.6.1.2.1.25.6.3",
                    Headers = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"1.2", "name"},
                        {"1.4", "type"},
                        {"1.5", "date"},
                        {"1.100", "description"},
                        {"1.101", "version"}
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
