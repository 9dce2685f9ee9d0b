/*
 * Turns a walk of the Host Resources storage table into one property with one item per storage
 * area, showing used bytes followed by total bytes in parentheses. Rows are found through the
 * index column, and each row's other cells are looked up by that index in an OID-keyed dictionary.
 * Unit counts are then multiplied into bytes.
 */
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;
using System.Collections.Generic;
using System.Linq;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpStoragesConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            // Empty input yields no property at all, rather than one reading 0 items.
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            var items = new List<SnmpDeviceHumanProperty.ItemData>();
            // ToDictionary throws if two variables share an Id.
            var data = variables.ToDictionary(x => x.Id, x => x);

            // Column 1 cells hold each row's hrStorageIndex, and the other columns are keyed by
            // their values, not by their OID suffixes.
            var supplies = data
                .Where(x => x.Key.StartsWith("1.3.6.1.2.1.25.2.3.1.1."))
                .ToArray();

            foreach (var supply in supplies)
            {
                var index = supply.Value.Data;

                GetStringValue("1.3.6.1.2.1.25.2.3.1.3." + index, data, out string description, out _);
                GetLongValue("1.3.6.1.2.1.25.2.3.1.4." + index, data, out long units, out _);
                GetLongValue("1.3.6.1.2.1.25.2.3.1.5." + index, data, out long size, out _);
                GetLongValue("1.3.6.1.2.1.25.2.3.1.6." + index, data, out long used, out _);

                // Size and usage are counts of allocation units, so units 4096 and used 1000 give
                // 4096000 bytes.
                var item = new SnmpDeviceHumanProperty.ItemData
                {
                    Name = description,
                    Value = BytesToString(units * used) + " (" + BytesToString(units * size) + ")",
                };

                if (includeRaw)
                {
                    // These Oids are relative to hrStorageTableOid: "1.3." + index is the entry's
                    // column 3 for that row, matching the header keys below.
                    item.RawData = new[]
                    {
                        new SnmpDeviceHumanProperty.RawValue {Oid = "1.3." + index, Value = description},
                        new SnmpDeviceHumanProperty.RawValue {Oid = "1.4." + index, Value = $"{units}"},
                        new SnmpDeviceHumanProperty.RawValue {Oid = "1.5." + index, Value = $"{size}"},
                        new SnmpDeviceHumanProperty.RawValue {Oid = "1.6." + index, Value = $"{used}"},
                    };
                }

                items.Add(item);
            }

            var property = new SnmpDeviceHumanProperty
            {
                Name = propertyName,
                Value = $"{items.Count} items",
                Items = items.OrderBy(x => x.Name).ToArray()
            };

            if (includeRaw)
            {
                property.RawHeader = new SnmpDeviceHumanProperty.RawHeaderData
                {
                    Root = SnmpConstants.hrStorageTableOid,
                    Headers = new Dictionary<string, string>
                    {
                        {"1.3", "description"},
                        {"1.4", "units"},
                        {"1.5", "size"},
                        {"1.6", "used"},
                    }
                };
            }

            return new[]
            {
                property,
            };
        }
    }


}
