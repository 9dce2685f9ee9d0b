/*
 * Adds a memory-use percentage and a start time to the process runtime record, keeps both out of
 * Newtonsoft JSON output, and can copy itself back into a plain base record.
 */
using Newtonsoft.Json;
using CYRORIO.Plugins.Models.Policy.Common;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Stat.Models.Extensions;
using System;

namespace CYRORIO.Plugins.Models.Entities
{
    public class ProcessRuntimeInfoEx : ProcessRuntimeInfo
    {
        /// <summary>
        /// JsonIgnore keeps this value out of JSON output.
        /// </summary>
        [JsonIgnore]
        public double MemoryUsagePercent { get; set; }

        [JsonIgnore]
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// Copies six base properties into a new base object; MemoryUsagePercent and StartTime are
        /// not carried over.
        /// </summary>
        public ProcessRuntimeInfo ToProcessRuntimeInfo()
            => new ProcessRuntimeInfo()
            {
                ParentId = ParentId,
                ProcessId = ProcessId,
                Name = Name,
                PhysicalMemoryUsage = PhysicalMemoryUsage,
                TotalProcessorTime = TotalProcessorTime,
                CPUUsagePercent = CPUUsagePercent
            };
    }
}
