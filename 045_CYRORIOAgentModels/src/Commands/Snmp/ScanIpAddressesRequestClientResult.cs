/*
 * Returns the scan's nullable search GUID with the inherited error fields.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class ScanIpAddressesRequestClientResult : ErrorResponseData
{
    [JsonProperty("search_guid")]
    public Guid? SearchGuid { get; set; }
}
