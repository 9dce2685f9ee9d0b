/*
 * Returns a script's Body text and a one-byte Type, plus error fields.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class GetScriptBodyDataResponseData: ErrorResponseData
    {
        public byte Type { get; set; }
        public string Body { get; set; }
    }
}
