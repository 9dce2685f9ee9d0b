/*
 * Extends ProcessRuntimeInfo with memory percentage and start time; JsonIgnore keeps both out of
 * System.Text.Json serialization.
 */
using CYRORIO.Stat.Models.Entities;
using System;
using System.Text.Json.Serialization;

namespace CYRORIO.Plugins.Shared.Runtime
{
    public class ProcessRuntimeInfoEx : ProcessRuntimeInfo
    {
        [JsonIgnore]
        public double MemoryUsagePercent { get; set; }

        [JsonIgnore]
        public DateTime? StartTime { get; set; }
    }
}
