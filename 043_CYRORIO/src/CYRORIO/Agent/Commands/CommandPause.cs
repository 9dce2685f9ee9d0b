/*
 * Pauses the agent for a duration parsed from text, so "00:05:00" means five minutes.
 */
using CYRORIO.Agent.Services;

namespace CYRORIO.Agent.Commands;

public static class CommandPause
{
    public static void Execute(IAgentService agentService, string time)
    {
        agentService.Pause(TimeSpan.Parse(time));
    }
}
