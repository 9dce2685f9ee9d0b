/*
 * Submits SNMP devices as one string, optionally tied to a search GUID sent under the search_guid
 * key.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class RegisterSnmpData : BaseRequestData
    {
        [JsonProperty("search_guid")]
        public Guid? SearchGuid { get; set; } = default;
        public string Devices { get; set; } = default;
    }
}
