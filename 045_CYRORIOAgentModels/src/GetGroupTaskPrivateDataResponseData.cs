/*
 * Returns a group task's PrivateData and a HidAccess flag, plus the inherited error fields.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class GetGroupTaskPrivateDataResponseData: ErrorResponseData
    {
        public Models.PrivateData PrivateData { get; set; }
        public bool HidAccess { get; set; }
    }
}
