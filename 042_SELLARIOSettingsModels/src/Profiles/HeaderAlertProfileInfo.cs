/*
 * Lightweight profile summary: id, name, creation time and ownership scope. The scope is written
 * as its enum name.
 */
using System;
using SELLARIO.Settings.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SELLARIO.Settings.Models.Profiles
{
    public class HeaderAlertProfileInfo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public SettingsOwnership ProfileType { get; set; }

        public DateTime Created { get; set; }
    }
}
