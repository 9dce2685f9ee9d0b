/*
 * Reports a command's outcome: agent version, an optional task GUID, result text and an error
 * flag. It does not derive from the error-response base.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class InvokeCommandResultData
    {
        public string AgentVersion { get; set; }
        public Guid? TaskGuid { get; set; }
        public string Result { get; set; }
        public bool Error { get; set; }
    }
}
