/*
 * Defines the update-check reply: NeedToUpdate defaults to false, and a build URL and a current
 * build number come with the inherited error fields.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class CheckUpdateResponseData: ErrorResponseData
    {
        public bool NeedToUpdate { get; set; } = false;
        public string BuildUrl { get; set; }
        public string CurrentBuildNumber { get; set; }
    }
}
