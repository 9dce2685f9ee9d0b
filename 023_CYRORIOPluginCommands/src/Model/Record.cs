/*
 * A named value with an optional type and child records, forming a tree. Find searches only the
 * direct children and returns the first whose name matches case-insensitively under the invariant
 * culture, or null if none does.
 */
using System;
using System.Collections.Generic;

namespace CYRORIO.Plugin.Commands.Model
{
    [Serializable]
    public class Record
    {
        static public Record Create(string name, string value, string type = "") => new Record() { Name = name, Value = value, Type = type };

        public string Name { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        public string Type { get; set; } = string.Empty;

        public List<Record> Records { get; set; } = new List<Record>();

        public Record Find(string name)
        {
            foreach (var rec in Records)
                if (rec.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    return rec;
            return null;
        }
    }
}
