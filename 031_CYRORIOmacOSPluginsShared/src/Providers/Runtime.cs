using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.macOS.Plugins.Shared
{
    /// <summary>
    /// Data provider for running processes: ps figures, CPU as a share of the whole machine and
    /// memory in bytes of the machine's total RAM.
    /// </summary>
    public class Runtime : InfoProvider
    {
        public Runtime(CYRORIO.Root.Common common, bool localProvider) : base(common, localProvider) { }

        public override object GetInfo()
        {
            var reader = CPURAMTotalReader.Refresh();
            return (reader.Processes ?? []).Select(p => new ProcessRuntimeInfo
            {
                ProcessId = int.TryParse(p.PID, out var pid) ? pid : 0,
                Name = p.Name,
                CPUUsagePercent = p.CPUUsageRaw / Environment.ProcessorCount,
                PhysicalMemoryUsage = (long)(reader.TotalMemoryBytes / 100.0 * p.RAMUsageRaw)
            }).ToArray();
        }
    }
}
