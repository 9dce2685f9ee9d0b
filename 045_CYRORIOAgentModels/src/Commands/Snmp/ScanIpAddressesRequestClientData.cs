/*
 * Extends the IP scan request with an optional subadmin id, inheriting ranges, search GUID and
 * timeout.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands.Snmp;

public class ScanIpAddressesRequestClientData : ScanIpAddressesRequestData
{
    [JsonProperty("subadmin_id")]
    public Guid? SubadminId { get; set; }
}
