/*
 * Turns a walk of the processor load table into one property that lists a load percentage for each
 * processor entry. Each entry under the load column becomes "Core n", numbered from 1 in
 * enumeration order and valued with its raw text plus " %". The items are then sorted by name.
 */
using System.Collections.Generic;
using System.Linq;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpCpuConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            List<SnmpDeviceHumanProperty.ItemData> items = new List<SnmpDeviceHumanProperty.ItemData>();
            var values = variables.ToDictionary(x => x.Id, x => x);

            var cores = values.Where(x => x.Key.StartsWith("1.3.6.1.2.1.25.3.3.1.2.")).ToArray();
            // Numbers come from dictionary enumeration order, not from the OID suffix, and the raw
            // Oids "1.2.n" use the same counter.
            var coreId = 0;
            foreach (var item in cores)
            {
                coreId++;
                var name = coreId;
                // Data is shown as-is, so a null value is displayed as " %".
                var value = item.Value.Data;

                SnmpDeviceHumanProperty.ItemData itemData = new SnmpDeviceHumanProperty.ItemData
                {
                    Name = $"Core {name}",
                    Value = $"{value} %"
                };

                if (includeRaw)
                {
                    itemData.RawData = new SnmpDeviceHumanProperty.RawValue[]
                    {
                        new SnmpDeviceHumanProperty.RawValue() { Oid = $"1.2.{coreId}", Value = value ?? "" },
                    };
                }

                items.Add(itemData);
            }

            // The sort compares names as strings, so with ten or more entries "Core 10" comes
            // before "Core 2".
            var cpu = new SnmpDeviceHumanProperty
            {
                Name = propertyName,
                Value = $"{items.Count} items",
                Items = items.OrderBy(x => x.Name).ToArray()
            };

            if (includeRaw)
            {
                // The root plus "1.2" identifies the load column.
                cpu.RawHeader =  new SnmpDeviceHumanProperty.RawHeaderData
                {
                    Root = "1.3.6.1.2.1.25.3.3",
                    Headers = new Dictionary<string, string>
                    {
                        { "1.2", "load" }
                    }
                };
            }
            return new SnmpDeviceHumanProperty[]
            {
                cpu
            };
        }
    }
}
