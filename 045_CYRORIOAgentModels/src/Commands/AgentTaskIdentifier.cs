using System;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models.Commands;

/// <summary>
/// Describes the agent task identifier
/// </summary>
public class AgentTaskIdentifier
{
    /// <summary>
    /// The agent task GUID
    /// </summary>
    [JsonProperty("agent_task_guid")]
    public Guid? AgentTaskGuid { get; set; }
    
    /// <summary>
    /// The agent custom GUID
    /// </summary>
    [JsonProperty("agent_custom_guid")]
    public Guid? AgentCustomGuid { get; set; }
}
