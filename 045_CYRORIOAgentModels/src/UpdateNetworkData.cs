/*
 * Request listing agents, each identified by an HID and a MAC address string.
 */
namespace CYRORIO.Agent.Models;


public class UpdateNetworkData : BaseRequestData
{
    public UdpData[] Agents { get; set; } = null!;

    public class UdpData
    {
        public string HID { get; set; } = null!;

        public string MacAddress { get; set; } = null!;
    }
}
