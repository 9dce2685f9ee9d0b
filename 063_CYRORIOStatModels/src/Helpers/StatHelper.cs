/*
 * Builds a catalog of every type in this assembly marked with StatTypeAttribute once, in the
 * static constructor. Lookups then filter that cached array by storage flag, type or name.
 */
using System;
using System.Linq;
using CYRORIO.Stat.Models.Attributes;
using CYRORIO.Stat.Models.Data;
using CYRORIO.Stat.Models.Extensions;
// ReSharper disable ClassNeverInstantiated.Global
// ReSharper disable UnusedMember.Global

namespace CYRORIO.Stat.Models.Helpers
{
    public static class StatHelper
    {
        private static readonly StatTypeData[] _allStatTypes;

        static StatHelper()
        {
            // With inherit true, an attribute on a base class counts wherever its usage allows
            // inheritance; only the first attribute found on a type is used.
            _allStatTypes = typeof(StatHelper).Assembly.GetTypes()
                .Select(c => new
                {
                    Type = c,
                    Attribute =
                        (StatTypeAttribute) c.GetCustomAttributes(typeof(StatTypeAttribute), true).FirstOrDefault()
                })
                .Where(c => c.Attribute != null)
                .Select(c =>
                    new StatTypeData(c.Type, c.Attribute.Name, c.Attribute.Storage, c.Attribute.History)).ToArray();
        }

        /// <summary>
        ///     Returns the list of available stat types.
        /// </summary>
        public static StatTypeData[] GetStatTypes(bool? storage = null)
        {
            // A null storage returns every entry; each call builds a new array.
            return _allStatTypes
                    .Where(c => storage.HasValue ? c.Storage == storage.Value : true)
                    .ToArray()
                ;
        }

        public static StatTypeData GetStatTypeByType(Type type)
        {
            var t = type;
            // For a generic such as List<AntivirusInfo>, only the first type argument is used, so
            // the lookup is by "AntivirusInfo".
            if (t.IsGenericType) t = t.GenericTypeArguments[0];
            // Matches the simple type name case-insensitively and ignores the namespace. The first
            // entry wins, and the result is null when nothing matches.
            return GetStatTypes().FirstOrDefault(c => c.Type.Name.EqualsIgnoreCase(t.Name));
        }

        public static StatTypeData GetStatTypeByName(string name)
        {
            // Matches the attribute name, such as "antivirus", ignoring case; a null name matches
            // nothing and returns null.
            return GetStatTypes().FirstOrDefault(c => c.Name.EqualsIgnoreCase(name));
        }
    }
}
