/*
 * Parses a JSON array of task identifiers and cancels each task through the task manager. The task
 * GUID wins when both identifiers are present, and the custom GUID is used only as a fallback.
 */
using Newtonsoft.Json;

using CYRORIO.Agent.Models.Commands;
using CYRORIO.Agent.Services;

namespace CYRORIO.Agent.Commands
{
    public static class CommandCancelAgentTasks
    {
        public static void Execute(IAgentTaskManager agentTaskManager, string data)
        {
            AgentTaskIdentifier[] input = JsonConvert.DeserializeObject<AgentTaskIdentifier[]>(data);
            foreach (var task in input)
            {
                // An entry with neither GUID set is skipped without error.
                if (task.AgentTaskGuid != null)
                {
                    agentTaskManager.Cancel(task.AgentTaskGuid.Value);
                }
                else if (task.AgentCustomGuid != null)
                {
                    agentTaskManager.CancelByCustomGuid(task.AgentCustomGuid.Value);
                }
            }
        }
    }
}
