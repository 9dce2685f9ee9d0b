/*
 * Adds no members to BaseRequestData; it only gives these requests their own type.
 */
using CYRORIO.Utils.Schedule.Constants;
using CYRORIO.Utils.Schedule.Models;
using CYRORIO.Utils.Schedule.Models.Base;

namespace CYRORIO.Agent.Models
{
    public class UdpPingRequestData : BaseRequestData
    {
    }
}
