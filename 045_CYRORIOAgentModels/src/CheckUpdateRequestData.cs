/*
 * Defines an update-check request carrying only the shared request envelope fields.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class CheckUpdateRequestData: BaseRequestData
    {

    }
}
