using CYRORIO.Agent.Models;
using CYRORIO.Agent.Services;

namespace CYRORIO.Agent.Commands
{
    public static class CommandGetServiceInfo
    {
        public static GetServiceInfoResultData Execute(IAgentService agentService) => agentService.GetServiceInfo();
    }
}
