/*
 * Defines the registration reply, adding a string-to-string StorageData map that stays null until
 * set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class RegisterResponseData: ServerResponseData
    {
        public Dictionary<string, string> StorageData { get; set; }
    }
}
