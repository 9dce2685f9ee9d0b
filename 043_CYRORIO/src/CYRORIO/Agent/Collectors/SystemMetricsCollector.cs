/*
 * Samples host metrics into a MetricSampleDto: CPU load, memory load, system-drive usage, network
 * throughput, uptime and the process working set. CPU and network are rates, so each call stores
 * the raw counters as the baseline for the next call, and the first call reports 0 for both. All
 * sampling runs under one lock, so concurrent Collect calls cannot interleave baseline reads and
 * writes. Windows APIs are used where present; other paths fall back or return 0.
 */
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Collectors;

public interface ISystemMetricsCollector
{
    MetricSampleDto Collect(DateTimeOffset collectedAt);
}

public sealed class SystemMetricsCollector : ISystemMetricsCollector
{
    private readonly object _gate = new();
    /// <summary>
    /// Raw cumulative counters from the previous CPU sample; null until the first successful read.
    /// </summary>
    private ulong? _previousIdleTime;
    private ulong? _previousKernelTime;
    private ulong? _previousUserTime;
    /// <summary>
    /// Previous adapter byte total and its timestamp, used to turn totals into a per-second rate.
    /// </summary>
    private long? _previousNetworkBytes;
    private DateTimeOffset? _previousNetworkSample;

    public MetricSampleDto Collect(DateTimeOffset collectedAt)
    {
        lock (_gate)
        {
            // Uptime is whole seconds from the millisecond tick count.
            return new MetricSampleDto(
                collectedAt,
                GetCpuPercent(),
                GetMemoryPercent(),
                GetSystemDriveUsedPercent(),
                GetNetworkBytesPerSecond(collectedAt),
                Math.Max(0L, Environment.TickCount64 / 1000),
                Environment.WorkingSet);
        }
    }

    private double GetCpuPercent()
    {
        if (!OperatingSystem.IsWindows() || NativeMethods.GetSystemTimes(out var idle, out var kernel, out var user) == 0)
            return 0d;

        var idleTime = idle.ToUInt64();
        var kernelTime = kernel.ToUInt64();
        var userTime = user.ToUInt64();
        var previousIdle = _previousIdleTime;
        var previousKernel = _previousKernelTime;
        var previousUser = _previousUserTime;

        // Baselines are replaced before the checks below, so even a sample that returns 0 becomes
        // the next reference.
        _previousIdleTime = idleTime;
        _previousKernelTime = kernelTime;
        _previousUserTime = userTime;

        if (previousIdle is null || previousKernel is null || previousUser is null)
            return 0d;

        // Kernel time from GetSystemTimes includes idle time, so kernel plus user is all CPU time
        // and busy time is that minus idle.
        var idleDelta = idleTime - previousIdle.Value;
        var totalDelta = (kernelTime - previousKernel.Value) + (userTime - previousUser.Value);
        // Requiring idleDelta <= totalDelta keeps the unsigned subtraction below from wrapping.
        if (totalDelta == 0 || idleDelta > totalDelta)
            return 0d;

        // Example: idle, kernel and user deltas of 600, 800 and 400 give total 1200 and (1200 -
        // 600) * 100 / 1200 = 50.
        var usage = ((totalDelta - idleDelta) * 100d) / totalDelta;
        return Math.Round(Math.Clamp(usage, 0d, 100d), 2);
    }

    private static double GetMemoryPercent()
    {
        if (OperatingSystem.IsWindows())
        {
            // Length must hold the struct size before the call; MemoryLoad is already a 0 to 100
            // percentage of physical memory in use.
            var status = NativeMethods.MemoryStatus.Create();
            if (NativeMethods.GlobalMemoryStatusEx(ref status) != 0)
                return Math.Round((double)status.MemoryLoad, 2);
        }

        // Reached off Windows or when the native call fails; it measures this process's managed
        // heap against memory available to the GC, not system-wide use.
        var gc = GC.GetGCMemoryInfo();
        if (gc.TotalAvailableMemoryBytes <= 0)
            return 0d;

        var used = GC.GetTotalMemory(forceFullCollection: false);
        return Math.Round(Math.Clamp((used * 100d) / gc.TotalAvailableMemoryBytes, 0d, 100d), 2);
    }

    private static double GetSystemDriveUsedPercent()
    {
        try
        {
            // Uses the system directory's root, falling back to the application folder's root.
            var root = Path.GetPathRoot(Environment.SystemDirectory);
            if (string.IsNullOrWhiteSpace(root))
                root = Path.GetPathRoot(AppContext.BaseDirectory);
            if (string.IsNullOrWhiteSpace(root))
                return 0d;

            var drive = new DriveInfo(root);
            if (!drive.IsReady || drive.TotalSize <= 0)
                return 0d;

            var usedBytes = drive.TotalSize - drive.AvailableFreeSpace;
            // Example: 500 GB total with 125 GB free gives 375 * 100 / 500 = 75.
            return Math.Round((usedBytes * 100d) / drive.TotalSize, 2);
        }
        catch (IOException)
        {
            return 0d;
        }
        catch (UnauthorizedAccessException)
        {
            return 0d;
        }
    }

    private double GetNetworkBytesPerSecond(DateTimeOffset collectedAt)
    {
        long total = 0;
        try
        {
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Counts only adapters that are up and not loopback, summing received and sent
                // bytes into one total.
                if (adapter.OperationalStatus != OperationalStatus.Up ||
                    adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;

                var stats = adapter.GetIPStatistics();
                total += stats.BytesReceived + stats.BytesSent;
            }
        }
        catch (NetworkInformationException)
        {
            // Returning here leaves the stored baseline untouched.
            return 0d;
        }

        var previousBytes = _previousNetworkBytes;
        var previousSample = _previousNetworkSample;
        _previousNetworkBytes = total;
        _previousNetworkSample = collectedAt;

        // A total lower than before, as when an adapter goes down, gives 0 but still becomes the
        // new baseline.
        if (previousBytes is null || previousSample is null || total < previousBytes.Value)
            return 0d;

        var elapsedSeconds = (collectedAt - previousSample.Value).TotalSeconds;
        if (elapsedSeconds <= 0)
            return 0d;

        // Example: totals of 10,000,000 then 10,600,000 bytes, 30 seconds apart, give 20,000 bytes
        // per second.
        return Math.Round((total - previousBytes.Value) / elapsedSeconds, 2);
    }

    private static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = false)]
        internal static extern int GetSystemTimes(out FileTime idleTime, out FileTime kernelTime, out FileTime userTime);

        [DllImport("kernel32.dll", SetLastError = false)]
        internal static extern int GlobalMemoryStatusEx(ref MemoryStatus buffer);

        internal struct FileTime
        {
            public uint LowDateTime;
            public uint HighDateTime;

            /// <summary>
            /// Joins the two 32-bit halves into one count of 100-nanosecond units.
            /// </summary>
            public readonly ulong ToUInt64() => ((ulong)HighDateTime << 32) | LowDateTime;
        }

        internal struct MemoryStatus
        {
            public uint Length;
            public uint MemoryLoad;
            public ulong TotalPhysical;
            public ulong AvailablePhysical;
            public ulong TotalPageFile;
            public ulong AvailablePageFile;
            public ulong TotalVirtual;
            public ulong AvailableVirtual;
            public ulong AvailableExtendedVirtual;

            public static MemoryStatus Create() => new()
            {
                Length = (uint)Marshal.SizeOf<MemoryStatus>()
            };
        }
    }
}
