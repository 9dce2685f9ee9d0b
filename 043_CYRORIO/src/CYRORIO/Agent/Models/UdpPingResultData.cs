/*
 * Extends BaseRequestData with one settable MacAddress string, which stays null until it is
 * assigned.
 */
using CYRORIO.Utils.Schedule.Models.Base;

namespace CYRORIO.Agent.Models
{
    public class UdpPingResultData : BaseRequestData
    {
        public string MacAddress { get; set; }
    }
}
