using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CYRORIO.Agent.Models.Commands.Enums;

namespace CYRORIO.Agent.Models.Commands;

#pragma warning disable 8618

/// <summary>
/// Describes the UpdateSettings data
/// </summary>
public class UpdateSettingsData
{
    /// <summary>
    /// The settings type
    /// </summary>
    [JsonProperty("type")]
    [JsonConverter(typeof(StringEnumConverter))]
    public SettingsType Type { get; set; }
}
