/*
 * Turns a walk of the host device table into one property listing devices with their status. Every
 * entry under the index column supplies a device index, and the device's type, description, status
 * and error count are looked up by that index. The type is an OID whose last part is mapped to a
 * device-type name. Rows without a usable type are dropped; the rest are named by description and
 * type, valued by status and error count, and sorted by name.
 */
using System.Collections.Generic;
using System.Linq;
using CYRORIO.Common.Snmp.Convertors.Snmp.Enums;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpHardwaresConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            List<SnmpDeviceHumanProperty.ItemData> items = new List<SnmpDeviceHumanProperty.ItemData>();
            var values = variables.ToDictionary(x => x.Id, x => x);

            foreach (var item in values.Where(x => x.Key.StartsWith("1.3.6.1.2.1.25.3.2.1.1.")).ToArray())
            {
                // The index column's value, not its OID suffix, keys the other columns.
                string id = item.Value.Data;
                GetStringValue("1.3.6.1.2.1.25.3.2.1.2." + id, values, out string hrDeviceType, out SnmpVariable hrDeviceTypeSnmp);
                // A row without a type entry or with a non-numeric suffix is skipped.
                if (hrDeviceType == null || !short.TryParse(hrDeviceType.Replace("1.3.6.1.2.1.25.3.1.", ""), out short hrDeviceTypeNumber))
                {
                    continue;
                }
                // A type OID "1.3.6.1.2.1.25.3.1.3" becomes 3 once the prefix is stripped; a
                // number with no HrDeviceTypeEnum member leaves description null.
                string description = GetEnumName<HrDeviceTypeEnum>(hrDeviceTypeNumber);
                GetStringValue("1.3.6.1.2.1.25.3.2.1.3." + id, values, out string hrDeviceDescr, out SnmpVariable hrDeviceDescrSnmp);
                GetEnumValue<HrDeviceStatusEnum>("1.3.6.1.2.1.25.3.2.1.5." + id, values, out string hrDeviceStatus, out SnmpVariable hrDeviceStatusSnmp);
                // A missing error count reads as 0, so no error suffix is added.
                GetIntValue("1.3.6.1.2.1.25.3.2.1.6." + id, values, out int hrDeviceError, out SnmpVariable hrDeviceErrorSnmp);

                // With a type name the item reads "descr (type)"; without one, it is the bare
                // description.
                SnmpDeviceHumanProperty.ItemData itemData = new SnmpDeviceHumanProperty.ItemData
                {
                    Name = description == null ? hrDeviceDescr : $"{hrDeviceDescr} ({description})",
                    Value = hrDeviceStatus + (hrDeviceError > 0 ? $" ({hrDeviceError} errors)" : "")
                };

                if (includeRaw)
                {
                    // The first raw value carries the resolved type name; the others carry the
                    // variables' text and the error count.
                    itemData.RawData = new SnmpDeviceHumanProperty.RawValue[]
                    {
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.1." + id, Value = description },
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.3." + id, Value = hrDeviceDescr },
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.5." + id, Value = hrDeviceStatusSnmp?.Data },
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.6." + id, Value = $"{hrDeviceError}" },
                    };
                }

                items.Add(itemData);
            }

            var cpu = new SnmpDeviceHumanProperty
            {
                Name = propertyName,
                Value = $"{items.Count} items",
                Items = items.OrderBy(x => x.Name).ToArray()
            };

            if (includeRaw)
            {
                
                if (includeRaw)
                {
                    // Headers map column prefixes to labels for the rows' raw Oids under Root.
                    cpu.RawHeader = new SnmpDeviceHumanProperty.RawHeaderData()
                    {
                        Root = "1.3.6.1.2.1.25.3.2",
                        Headers = new Dictionary<string, string>
                        {
                            { "1.2", "type" },
                            { "1.3", "description" },
                            { "1.5", "status" },
                            { "1.6", "errors" }
                        }
                    };
                }
            }

            return new SnmpDeviceHumanProperty[]
            {
                cpu
            };
        }
    }
}
