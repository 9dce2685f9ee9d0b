/*
 * Display model filled by the converters. It holds a named property with a summary value and item
 * rows, each row having a name, a value and optional raw OID values. An optional raw header gives
 * the Root and column labels that explain the rows' relative Oids.
 */
using System.Collections.Generic;

namespace CYRORIO.Common.Snmp.Models
{
    public class SnmpDeviceHumanProperty
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public ItemData[] Items { get; set; }

        public RawHeaderData RawHeader { get; set; }

        public RawValue[] RawData { get; set; }

        public class RawValue
        {
            public string Oid { get; set; }

            public string Value { get; set; }

            public byte[] Bytes { get; set; }
        }

        public class RawHeaderData
        {
            public string Root { get; set; }

            public Dictionary<string, string> Headers { get; set; }
        }

        public class ItemData
        {
            public string Name { get; set; }

            public string Value { get; set; }

            public RawValue[] RawData { get; set; }
        }
    }
}
