/*
 * Create request for a profile. It adds OS targeting, written as enum names, on top of the update
 * shape, so the update model has no OS fields.
 */
using SELLARIO.Settings.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SELLARIO.Settings.Models.Profiles
{
    public class RegisterProfileData : UpdateProfileData
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public OsType OsType { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public OsPlatformType PlatformType { get; set; }
    }
}
