using CYRORIO.macOS.Common;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.macOS.Plugins.Shared
{
    /// <summary>
    /// Data provider for memory totals: physical RAM (system_profiler), used RAM (ps) and the swap
    /// files' size (/private/var/vm).
    /// </summary>
    public class Memory : InfoProvider
    {
        public Memory(CYRORIO.Root.Common common, bool localProvider) : base(common, localProvider) { }

        public override object GetInfo()
        {
            var reader = CPURAMTotalReader.Refresh();
            return new[] { new TotalMemoryInfo
            {
                HardwarePhysicalMemorySize = reader.TotalMemoryBytes,
                HardwareVirtualMemorySize = new VirtualMemoryReader().Read(),
                FreePhysicalMemoryKb = (reader.TotalMemoryBytes - reader.MemoryUsageBytes) / 1024
            } };
        }
    }
}
