using CYRORIO.Agent.Models.Commands;
using CYRORIO.Agent.Services;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Commands
{
    public static class CommandGetAgentTasks
    {
        /// <summary>The descriptors of the running agent tasks named in the JSON AgentTaskIdentifier[]; all when it names none.</summary>
        public static string Execute(IAgentTaskManager agentTaskManager, string data)
        {
            var ids = string.IsNullOrWhiteSpace(data) ? null : JsonConvert.DeserializeObject<AgentTaskIdentifier[]>(data);
            var result = ids == null || ids.Length == 0
                ? agentTaskManager.GetDescriptors()
                : ids.SelectMany(x => x.AgentTaskGuid != null
                    ? new[] { agentTaskManager.GetDescriptor(x.AgentTaskGuid.Value) }
                    : x.AgentCustomGuid != null ? agentTaskManager.GetDescriptorsByCustomGuid(x.AgentCustomGuid.Value) : []).Where(x => x != null).ToArray();
            return JsonConvert.SerializeObject(result);
        }
    }
}
