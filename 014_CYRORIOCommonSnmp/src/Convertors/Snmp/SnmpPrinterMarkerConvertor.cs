/*
 * Builds a table of printer marker supplies from a flat set of SNMP variables. Each variable under
 * one column identifies a row by its last OID segment, and that index is used to look up the type,
 * description, unit, capacity and level columns through the base-class helpers. Each row becomes
 * an item with a used-percentage text, the items are sorted by name, and the parent property
 * reports the item count. With raw output, rows carry index-relative OIDs whose prefixes match the
 * keys of a header rooted at the supplies table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRORIO.Common.Snmp.Convertors.Snmp.Enums;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpPrinterMarkerConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            var itemVariables = new List<SnmpDeviceHumanProperty.ItemData>();

            // Keying by Id lets each column be fetched by its exact OID; two variables with the
            // same Id make ToDictionary throw.
            var context = variables.ToDictionary(x => x.Id, x => x);

            var oids = context.Where(x => x.Key.StartsWith("1.3.6.1.2.1.43.11.1.1.2.1")).ToArray();
            foreach (var oid in oids)
            {
                // For the Id 1.3.6.1.2.1.43.11.1.1.2.1.3 the index is 3, so the type is read from
                // 1.3.6.1.2.1.43.11.1.1.5.1.3.
                var itemIndex = oid.Key.Split('.').Last();
                
                GetEnumValue<HrtMarkerSuppliesTypeEnum>($"1.3.6.1.2.1.43.11.1.1.5.1.{itemIndex}", context, out string type, out SnmpVariable typeVariable);
                GetStringValue($"1.3.6.1.2.1.43.11.1.1.6.1.{itemIndex}", context, out string description, out SnmpVariable _);
                GetEnumValue<HrtMarkerSuppliesSupplyUnitTCEnum>($"1.3.6.1.2.1.43.11.1.1.7.1.{itemIndex}", context, out string unit, out SnmpVariable unitVariable);
                GetDoubleValue($"1.3.6.1.2.1.43.11.1.1.8.1.{itemIndex}", context, out double maxCapacity, out SnmpVariable maxVariable);
                GetDoubleValue($"1.3.6.1.2.1.43.11.1.1.9.1.{itemIndex}", context, out double level, out SnmpVariable levelVariable);

                var used = GetUsedValue(level, maxCapacity);

                // A negative capacity leaves the value empty. Otherwise, level 30 and capacity 200
                // give used 15 and the text "type: 15/200 % [unit]".
                var itemData = new SnmpDeviceHumanProperty.ItemData
                {
                    Name = description ?? "", Value = maxCapacity < 0d ? string.Empty : $"{type}: {used}/{maxCapacity} % [{unit}]"
                };

                if (includeRaw)
                {
                    // Each Oid is a header key plus the index, and Root, a dot and "1.8.1" rebuild
                    // the capacity column OID queried above.
                    itemData.RawData = new[]
                    {
                        new SnmpDeviceHumanProperty.RawValue {Oid = $"1.5.1.{itemIndex}", Value = typeVariable?.Data},
                        new SnmpDeviceHumanProperty.RawValue {Oid = $"1.6.1.{itemIndex}", Value = description},
                        new SnmpDeviceHumanProperty.RawValue {Oid = $"1.7.1.{itemIndex}", Value = unitVariable?.Data},
                        new SnmpDeviceHumanProperty.RawValue {Oid = $"1.8.1.{itemIndex}", Value = $"{maxCapacity}"},
                        new SnmpDeviceHumanProperty.RawValue {Oid = $"1.9.1.{itemIndex}", Value = $"{level}"}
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
                result.RawHeader = new SnmpDeviceHumanProperty.RawHeaderData
                {
                    Root = "1.3.6.1.2.1.43.11.1",
                    Headers = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"1.5.1", "type"},
                        {"1.6.1", "description"},
                        {"1.7.1", "unit"},
                        {"1.8.1", "maxCapacity"},
                        {"1.9.1", "level"}
                    }
                };
            }

            return new[]
            {
                result
            };
        }

        /// <summary>
        /// A negative capacity returns 0. Otherwise level is divided by capacity, scaled to a
        /// percentage and rounded to two decimals, so 1 of 3 gives 33.33.
        /// </summary>
        private static double GetUsedValue(double level, double maxCapacity)
        {
            if (maxCapacity < 0)
            {
                return 0;
            }

            return Math.Round(level / maxCapacity * 100, 2);
        }
    }
}
