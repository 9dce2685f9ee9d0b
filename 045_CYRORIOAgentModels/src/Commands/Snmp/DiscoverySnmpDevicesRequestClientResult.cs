/*
 * Error-capable reply to a discovery request, carrying its GUID as "search_guid".
 */
using System;
using Newtonsoft.Json;
using CYRORIO.Control.Models;

namespace CYRORIO.Agent.Models.Commands.Snmp;


public class DiscoverySnmpDevicesRequestClientResult : ErrorResponseData
{    
    [JsonProperty("search_guid")]
    public Guid? SearchGuid { get; set; }
}
