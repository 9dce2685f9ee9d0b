/*
 * Turns a walk of the interface table into one property that lists interfaces by description.
 * Every entry under the index column supplies an interface index. Description, physical address,
 * operational status and the in and out octet counters are looked up by that index through the
 * base helpers. Each interface becomes an item whose value combines status, address and counters,
 * optionally with raw column values, and the items are sorted by description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRORIO.Common.Snmp.Convertors.Snmp.Enums;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpInterfacesConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            List<SnmpDeviceHumanProperty.ItemData> items = new List<SnmpDeviceHumanProperty.ItemData>();
            var values = variables.ToDictionary(x => x.Id, x => x);

            foreach (var item in values.Where(x => x.Key.StartsWith("1.3.6.1.2.1.2.2.1.1.")).ToArray())
            {
                // The index column's value keys the other columns of the same interface.
                string id = item.Value.Data;
                GetStringValue("1.3.6.1.2.1.2.2.1.2." + id, values, out string ifDescr, out SnmpVariable ifDescrSnmp);
                // Trailing NUL characters are removed so they neither show in names nor affect
                // sorting.
                ifDescr = ifDescr.TrimEnd((char)0);
                GetStringValue("1.3.6.1.2.1.2.2.1.6." + id, values, out string ifPhysAddress, out SnmpVariable ifPhysAddressSnmp);
                // With at least eight bytes, bytes 2 to 7 are written as six hex pairs joined by
                // colons, e.g. "00:1A:2B:3C:4D:5E"; with fewer or no bytes the Data text is kept.
                if (ifPhysAddressSnmp.Bytes?.Length >= 8)
                {
                    ifPhysAddress = BitConverter.ToString(ifPhysAddressSnmp.Bytes, 2, 6).Replace("-", ":");
                }
                GetEnumValue<IfOperStatusEnum>("1.3.6.1.2.1.2.2.1.8." + id, values, out string ifOperStatus, out SnmpVariable ifOperStatusSnmp);
                // The counters are parsed with long.Parse, so text above long.MaxValue throws.
                GetLongValue("1.3.6.1.2.1.2.2.1.10." + id, values, out long ifInOctets, out SnmpVariable ifInOctetsSnmp);
                GetLongValue("1.3.6.1.2.1.2.2.1.16." + id, values, out long ifOutOctets, out SnmpVariable ifOutOctetsSnmp);

                SnmpDeviceHumanProperty.ItemData itemData = new SnmpDeviceHumanProperty.ItemData
                {
                    Name = ifDescr,
                    Value = $"{ifOperStatus} (PhysAddress: {ifPhysAddress ?? "-"} InOctets: {ifInOctets} OutOctets: {ifOutOctets})".Trim()
                };

                if (includeRaw)
                {
                    itemData.RawData = new SnmpDeviceHumanProperty.RawValue[]
                    {
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.2." + id, Value = ifDescr },
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.6." + id, Value = ifPhysAddressSnmp.Data ?? "" },
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.8." + id, Value = ifOperStatusSnmp?.Data },
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.10." + id, Value = $"{ifInOctets}" },
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.16." + id, Value = $"{ifOutOctets}" },
                    };
                }

                items.Add(itemData);
            }

            var interfaces = new SnmpDeviceHumanProperty
            {
                Name = propertyName,
                Value = $"{items.Count} items",
                Items = items.OrderBy(x => x.Name).ToArray()
            };

            if (includeRaw)
            {
                interfaces.RawHeader = new SnmpDeviceHumanProperty.RawHeaderData()
                {
                    Root = "1.3.6.1.2.1.2.2",
                    Headers = new Dictionary<string, string>
                    {
                        { "1.2", "description" },
                        { "1.6", "physAddress" },
                        { "1.8", "operStatus" },
                        { "1.10", "inOctets" },
                        { "1.16", "outOctets" }
                    }
                };
            }
            return new SnmpDeviceHumanProperty[]
            {
                interfaces
            };
        }
    }
}
