using CYRORIO.macOS.Common;
using CYRORIO.macOS.Tools;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Stat.Models.Entities;
using Root = CYRORIO.Root;

namespace CYRORIO.macOS.Plugins.Shared.Collectors
{
    /// <summary>
    /// Summary of a usage percentage: Value is the percentage, State Warning from the warning
    /// percentage and Alarm from the alert percentage of the alert settings.
    /// </summary>
    public static class UsageState
    {
        public static SummaryStateInfo Build(string title, double percent, double warning, double alarm) => new()
        {
            Title = title,
            Description = $"{title} usage (%)",
            Value = Math.Round(percent, 2).ToString(),
            State = percent >= alarm ? SummaryState.Alarm : percent >= warning ? SummaryState.Warning : SummaryState.OK
        };
    }

    /// <summary>CPU usage of the whole machine (ps).</summary>
    public class CPUCollector : Root.Common
    {
        private readonly CPURAMTotalReader _reader;
        public CPUCollector(Root.Common common) : base(common) { _reader = new CPURAMTotalReader(this); }

        public SummaryStateInfo GetSummaryStateInfo() => UsageState.Build("CPU", _reader.Refresh().CPUUsagePercent,
            SettingsAlerts.Settings.HighCpuUsage.WarningPercent, SettingsAlerts.Settings.HighCpuUsage.AlertPercent);
    }

    /// <summary>RAM usage of the whole machine (ps).</summary>
    public class RAMCollector : Root.Common
    {
        private readonly CPURAMTotalReader _reader;
        public RAMCollector(Root.Common common) : base(common) { _reader = new CPURAMTotalReader(this); }

        public SummaryStateInfo GetSummaryStateInfo() => UsageState.Build("RAM", _reader.Refresh().MemoryUsagePercent,
            SettingsAlerts.Settings.HighMemoryUsage.WarningPercent, SettingsAlerts.Settings.HighMemoryUsage.AlertPercent);
    }

    /// <summary>
    /// Used space of the boot volume (mounted at /) and the SMART status of the disks
    /// (system_profiler storage list).
    /// </summary>
    public class HDDCollector : Root.Common
    {
        private HddDescriptor[] _volumes = [];
        public long CurrentLetterTotalSpace { get; private set; }
        public long CurrentLetterFreeSpace { get; private set; }

        public HDDCollector(Root.Common common) : base(common) { }

        public SummaryStateInfo GetSummaryStateInfo()
        {
            _volumes = new HddsReader(this).Read();
            var boot = _volumes.FirstOrDefault(v => v.MountPoint == "/") ?? throw new InvalidOperationException("No boot volume in the storage list");
            CurrentLetterTotalSpace = new To().Long(boot.Capacity);
            CurrentLetterFreeSpace = new To().Long(boot.Free);
            var used = CurrentLetterTotalSpace > 0 ? 100.0 * (CurrentLetterTotalSpace - CurrentLetterFreeSpace) / CurrentLetterTotalSpace : 0;
            return UsageState.Build("HDD", used, SettingsAlerts.Settings.LowDiskSpace.WarningPercent, SettingsAlerts.Settings.LowDiskSpace.AlertPercent);
        }

        /// <summary>
        /// Alarm when a disk reports "Failing"; disks without SMART support count as healthy.
        /// </summary>
        public SummaryStateInfo SMART()
        {
            var failing = _volumes.Where(v => v.SMARTStatus.Equals("Failing", StringComparison.OrdinalIgnoreCase)).Select(v => v.BSDName).ToArray();
            var state = failing.Length > 0 ? SummaryState.Alarm : SummaryState.OK;
            return new SummaryStateInfo { Title = "SMART", State = state, Value = state, Description = failing.Length > 0 ? "Failing: " + string.Join(", ", failing) : "OK" };
        }
    }
}
