using System.Runtime.InteropServices;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.Plugins.Extensions.MemoryExp
{
    /// <summary>Physical memory in use, from psapi GetPerformanceInfo (Windows) or /proc/meminfo.</summary>
    public static class PsApiWrapper
    {
        public class PerformanceInfo
        {
            public long PhysicalTotalBytes { get; set; }
            public long PhysicalUsedBytes { get; set; }
            public double PhysicalUsedPercent => PhysicalTotalBytes > 0 ? PhysicalUsedBytes * 100.0d / PhysicalTotalBytes : 0.0d;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PERFORMANCE_INFORMATION
        {
            public int cb;
            public UIntPtr CommitTotal, CommitLimit, CommitPeak, PhysicalTotal, PhysicalAvailable, SystemCache,
                KernelTotal, KernelPaged, KernelNonpaged, PageSize;
            public int HandleCount, ProcessCount, ThreadCount;
        }

        [DllImport("psapi.dll", SetLastError = true)]
        private static extern bool GetPerformanceInfo(out PERFORMANCE_INFORMATION info, int size);

        public static PerformanceInfo GetPerformanceInfo()
        {
            if (OperatingSystem.IsWindows())
            {
                if (!GetPerformanceInfo(out var pi, Marshal.SizeOf<PERFORMANCE_INFORMATION>()))
                    throw new System.ComponentModel.Win32Exception();
                var page = (long)pi.PageSize;
                return new PerformanceInfo
                {
                    PhysicalTotalBytes = (long)pi.PhysicalTotal * page,
                    PhysicalUsedBytes = ((long)pi.PhysicalTotal - (long)pi.PhysicalAvailable) * page
                };
            }

            // /proc/meminfo lines read "MemTotal:  16314748 kB".
            var kb = File.ReadLines("/proc/meminfo").Select(l => l.Split(':', 2))
                .ToDictionary(p => p[0], p => long.Parse(p[1].Trim().Split(' ')[0]) * 1024);
            return new PerformanceInfo { PhysicalTotalBytes = kb["MemTotal"], PhysicalUsedBytes = kb["MemTotal"] - kb["MemAvailable"] };
        }
    }

    /// <summary>Machine memory load; each reading of MemoryUsagePercent is taken anew.</summary>
    public class MemoryExplorer
    {
        private readonly LoggerWrapper _logger;
        private PsApiWrapper.PerformanceInfo _info = new();

        public MemoryExplorer(LoggerWrapper logger)
        {
            _logger = logger;
            Refresh();
        }

        public void Refresh() => _info = PsApiWrapper.GetPerformanceInfo();

        public double MemoryUsagePercent
        {
            get
            {
                Refresh();
                return _info.PhysicalUsedPercent;
            }
        }

        /// <summary>A byte count as a percent of the installed physical memory.</summary>
        public double ToPercent(long bytes) => _info.PhysicalTotalBytes > 0 ? bytes * 100.0d / _info.PhysicalTotalBytes : 0.0d;
    }
}
