/*
 * Plain metadata record marking whether an item is a profile and which scope and OS it targets.
 * The three enum properties are written to and read from JSON as member names rather than numbers,
 * through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SELLARIO.Settings.Models.Enums;

namespace SELLARIO.Settings.Models
{
    public class CustomMetaData
    {
        public bool IsProfile { get; set; }
        public string ProfileName { get; set; }
        public string Id { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public SettingsOwnership Ownership { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public OsType OsType { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public OsPlatformType PlatformType { get; set; }

    }
}
