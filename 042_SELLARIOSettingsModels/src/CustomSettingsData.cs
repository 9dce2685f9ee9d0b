/*
 * Full settings record. It inherits Body, the Id/Type metadata and the path, timestamp and hash
 * fields through SettingsData, and adds ownership scope, OS targeting (serialized as enum names)
 * and a company name.
 */
using SELLARIO.Settings.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SELLARIO.Settings.Models
{
    public class CustomSettingsData : SettingsData
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public SettingsOwnership Ownership { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public OsType OsType { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public OsPlatformType PlatformType { get; set; }

        public string CompanyName { get; set; }
    }
}
