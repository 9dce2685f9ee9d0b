/*
 * Names a response type that adds no members of its own to ServerResponseData.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class AddDataResponseData: ServerResponseData
    {
    }
}
