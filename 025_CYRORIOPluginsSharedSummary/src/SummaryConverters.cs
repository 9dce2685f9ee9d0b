/*
 * Converts runtime process entries into the stored model format. For each entry it copies the
 * parent id, process id, name, physical memory use, total processor time and CPU percent, keeping
 * the input order. An empty collection gives an empty list.
 */
namespace CYRORIO.Plugins.Shared.Summary
{
    using System.Collections.Generic;

    using CYRORIO.Plugins.Shared.Runtime;
    using CYRORIO.Stat.Models.Entities;

    public class SummaryConverters
    {
        public List<ProcessRuntimeInfo> ProcListToModelFormat(IReadOnlyCollection<ProcessRuntimeInfoEx> procs)
        {
            var x = new List<ProcessRuntimeInfo>();

            foreach (var info in procs)
                x.Add(new ProcessRuntimeInfo
                      {
                          ParentId = info.ParentId,
                          ProcessId = info.ProcessId,
                          Name = info.Name,
                          PhysicalMemoryUsage = info.PhysicalMemoryUsage,
                          TotalProcessorTime = info.TotalProcessorTime,
                          CPUUsagePercent = info.CPUUsagePercent
                      });

            return x;
        }
    }
}
