/*
 * Tree node for one process's identity, memory and processor figures; Childs starts as an empty
 * list, so child nodes can be added without a null check.
 */
using System.Collections.Generic;

namespace CYRORIO.Plugins.Shared.Runtime
{
    public class ProcessRuntimeInfoWithChilds
    {
        public int ParentId { get; set; }

        public int ProcessId { get; set; }

        public string Name { get; set; }

        public long PhysicalMemoryUsage { get; set; }

        public long TotalProcessorTime { get; set; }

        public double CPUUsagePercent { get; set; }

        public List<ProcessRuntimeInfoWithChilds> Childs { get; set; } = new List<ProcessRuntimeInfoWithChilds>();
    }
}
