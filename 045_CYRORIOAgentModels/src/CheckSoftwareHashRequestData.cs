/*
 * Defines the shared envelope for the request types here: a stage key, a company, and nested agent
 * and computer descriptions. A hash-check request then adds a single Hash string to that envelope.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public abstract class BaseRequestData
    {
        public string SELLARIOStageKey { get; set; }
        public string CompanyId { get; set; }
        /// <summary>
        /// Agent and Computer are created eagerly, so callers can set nested fields directly.
        /// </summary>
        public AgentData Agent { get; set; } = new AgentData();
        public ComputerData Computer { get; set; } = new ComputerData();
        /// <summary>
        /// Only subclasses can construct the envelope, since the class is abstract and the
        /// constructor protected.
        /// </summary>
        protected BaseRequestData()
        { }

        public class AgentData
        {
            public string BuildType { get; set; }
            public Guid OwnerId { get; set; }
            public string Path { get; set; }
            public string Version { get; set; }
            public bool NetworkAgent { get; set; } = false;
        }

        public class ComputerData
        {
            public string HID { get; set; }
            public string ComputerName { get; set; }
            public PlatformID Platform { get; set; }
            public string OsName { get; set; }
            public string Ip4Address { get; set; }
            public string Ip6Address { get; set; }
        }
    }
    public class CheckSoftwareHashRequestData : BaseRequestData
    {
        public string Hash { get; set; }
    }
}
