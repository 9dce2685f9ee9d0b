/*
 * Turns a walk of the TCP connection table into one summary property whose items are connections.
 * Convert indexes the variables by OID and treats every entry under the state column as one row.
 * It takes that row's index suffix and uses the base class helpers to look up the local and remote
 * address and port columns with the same suffix. Each row is named "local:port remote:port" and
 * valued with its state name, optionally carries raw column values, and the rows are sorted by
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using CYRORIO.Common.Snmp.Convertors.Snmp.Enums;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpConnectionsConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            // An empty walk yields an empty array rather than a property reporting "0 items".
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            List<SnmpDeviceHumanProperty.ItemData> items = new List<SnmpDeviceHumanProperty.ItemData>();
            // ToDictionary throws an ArgumentException if two variables share an Id, so each OID
            // must appear only once in the walk.
            var values = variables.ToDictionary(x => x.Id, x => x);

            foreach (var item in values.Where(x => x.Key.StartsWith("1.3.6.1.2.1.6.13.1.1.")).ToArray())
            {
                // For a key "1.3.6.1.2.1.6.13.1.1.10.0.0.1.22.0.0.0.0.0" the suffix is
                // "10.0.0.1.22.0.0.0.0.0", which is reused as the row key for columns 2 to 5.
                var indexId = item.Value.Id.Replace("1.3.6.1.2.1.6.13.1.1.", "");
                // A missing column gives a null string or a zero port, but a state or port that is
                // present and not numeric makes the parse inside the helper throw.
                GetEnumValue<TcpConnState>("1.3.6.1.2.1.6.13.1.1." + indexId, values, out string tcpConnState, out SnmpVariable tcpConnStateSnmp);
                GetStringValue("1.3.6.1.2.1.6.13.1.2." + indexId, values, out string localAddress, out SnmpVariable localAddressSnmp);
                GetIntValue("1.3.6.1.2.1.6.13.1.3." + indexId, values, out int localPort, out SnmpVariable localPortSnmp);
                GetStringValue("1.3.6.1.2.1.6.13.1.4." + indexId, values, out string remAddress, out SnmpVariable remAddressSnmp);
                GetIntValue("1.3.6.1.2.1.6.13.1.5." + indexId, values, out int remPort, out SnmpVariable remPortSnmp);

                SnmpDeviceHumanProperty.ItemData itemData = new SnmpDeviceHumanProperty.ItemData
                {
                    Name = $"{localAddress}:{localPort} {remAddress}:{remPort}",
                    Value = tcpConnState ?? ""
                };

                if (includeRaw)
                {
                    // Oids are relative to the header Root, so "1.2." plus the suffix, joined to
                    // the root, gives the column-2 OID of the same row.
                    itemData.RawData = new SnmpDeviceHumanProperty.RawValue[]
                    {
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.1." + indexId, Value = (item.Value.Data ?? "") },
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.2." + indexId, Value = localAddress },
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.3." + indexId, Value = $"{localPort}" },
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.4." + indexId, Value = remAddress ?? "" },
                        new SnmpDeviceHumanProperty.RawValue() { Oid = "1.5." + indexId, Value = $"{remPort}" },
                    };
                }

                items.Add(itemData);
            }

            var tcpConnections = new SnmpDeviceHumanProperty
            {
                Name = propertyName,
                Value = $"{items.Count} items",
                Items = items.OrderBy(x => x.Name).ToArray()
            };

            if (includeRaw)
            {
                // Headers label the column prefixes that start each row's raw Oids.
                tcpConnections.RawHeader = new SnmpDeviceHumanProperty.RawHeaderData()
                {
                    Root = "1.3.6.1.2.1.6.13",
                    Headers = new Dictionary<string, string>
                    {
                        { "1.1", "state" },
                        { "1.2", "localAddress" },
                        { "1.3", "localPort" },
                        { "1.4", "remAddress" },
                        { "1.5", "remPort" },
                    }
                };
            }

            return new SnmpDeviceHumanProperty[]
            {
                tcpConnections
            };
        }
    }
}
