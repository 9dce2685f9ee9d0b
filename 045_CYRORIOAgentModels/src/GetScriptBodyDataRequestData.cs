/*
 * Asks for a script body by the GUID of its version.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class GetScriptBodyDataRequestData: BaseRequestData
    {
        public Guid VersionGuid { get; set; }
    }
}
