/*
 * Passes a continue request straight to the agent service; this command takes no input data.
 */
using Newtonsoft.Json;

using CYRORIO.Agent.Services;

namespace CYRORIO.Agent.Commands
{
    public static class CommandContinue
    {
        public static void Execute(IAgentService agentService)
        {
            agentService.Continue();
        }
    }
}
