/*
 * Answers a hash check: Valid stays false unless set, next to the inherited error fields.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class CheckSoftwareHashResponseData: ErrorResponseData
    {
        public bool Valid { get; set; } = false;
    }
}
