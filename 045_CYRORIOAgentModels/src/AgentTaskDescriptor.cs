/*
 * Holds one agent task's identity, text, payload, status and progress for JSON exchange, with
 * explicit snake_case keys on the GUID, channel and subadmin fields.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class AgentTaskDescriptor
    {
        [JsonProperty("agent_task_guid")]
        public Guid AgentTaskGuid { get; private set; } = Guid.NewGuid();
        [JsonProperty("agent_custom_guid")]
        public Guid? AgentCustomGuid { get; set; } = default;
        public string Code { get; set; } = default;
        public string Name { get; set; } = default;
        public string Description { get; set; } = default;
        public string Data { get; set; } = default;
        public string Status { get; set; } = default;
        /// <summary>
        /// A byte holds 0 to 255; nothing here limits Progress to a percentage.
        /// </summary>
        public byte Progress { get; set; } = default;
        [JsonProperty("channel_id")]
        public string ChannelId { get; set; } = default;
        [JsonProperty("subadmin_id")]
        public Guid? SubadminId { get; set; }
        [JsonProperty("depend_on_subadmin")]
        public bool DependOnSubadmin { get; set; }
    }
}
