using CYRORIO.Agent.Models;
using CYRORIO.Utils;
using Microsoft.Extensions.Logging;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace CYRORIO.Agent.Common.Helpers
{
    /// <summary>Fills the agent and computer parts every request to the API carries.</summary>
    public static class RequestDataHelper
    {
        public static void PrepareData(BaseRequestData data, Guid ownerId, bool networkAgent, string stageKey, ILogger logger)
        {
            data.SELLARIOStageKey = stageKey;
            data.Agent.OwnerId = ownerId;
            data.Agent.NetworkAgent = networkAgent;
            data.Agent.Path = AppHelper.GetAppDirectoryName();
            data.Agent.Version = AppHelper.GetCyrorioAgentAssemblyVersion()?.ToString();
            data.Computer.HID = MSP360Data.GetHid(true);
            data.Computer.ComputerName = AppHelper.GetComputerName();
            data.Computer.Platform = Environment.OSVersion.Platform;
            data.Computer.OsName = RuntimeInformation.OSDescription;
            try
            {
                var addresses = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(x => x.GetIPProperties().UnicastAddresses).Select(x => x.Address).ToArray();
                data.Computer.Ip4Address = addresses.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString();
                data.Computer.Ip6Address = addresses.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetworkV6)?.ToString();
            }
            catch (NetworkInformationException ex)
            {
                logger.LogWarning(ex, "Network addresses not read");
            }
        }
    }
}
