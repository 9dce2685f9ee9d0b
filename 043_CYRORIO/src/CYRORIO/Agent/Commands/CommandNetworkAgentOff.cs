/*
 * Turns the network agent flag off, then restarts the network service on a background task without
 * waiting for it.
 */
using CYRORIO.Agent.Services.Support;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Agent.Commands;

public static class CommandNetworkAgentOff
{
    public static void Execute(INetworkService networkService)
    {
        MSP360Data.SetNetworkAgent(false);
        _ = Task.Run(() =>
        {
            networkService.Restart();
        });
    }
}
