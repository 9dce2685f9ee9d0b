using Hardware.Info;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace CYRORIO.Utils
{
    public class MemoryStatus
    {
        public ulong TotalPhysical { get; set; }
        public ulong AvailablePhysical { get; set; }
    }

    /// <summary>Facts of this machine and the system log.</summary>
    public static class SystemHelper
    {
        /// <summary>Writes to the Windows Application event log under <paramref name="source"/>, elsewhere to standard error.</summary>
        public static void WriteLog(string text, string source)
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    EventLog.WriteEntry(source, text, EventLogEntryType.Information);
                    return;
                }
            }
            catch (Exception)
            {
            }
            Console.Error.WriteLine($"{source}: {text}");
        }

        public static bool IsAdminUser(bool checkElevation)
        {
            if (OperatingSystem.IsWindows())
            {
                using var identity = WindowsIdentity.GetCurrent();
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
            return Environment.UserName == "root";
        }

        /// <summary>CPUs from /proc/cpuinfo (Linux), WMI (Windows), else one entry for the logical processors.</summary>
        public static List<CPU> GetCpuList(bool includeCores)
        {
            if (OperatingSystem.IsWindows())
            {
                return Platform.Windows.WmiHelper.GetObjects("SELECT Name, NumberOfCores FROM Win32_Processor", "Name", 64)
                    .Select(x => new CPU { Name = x.Properties[0].Value as string }).ToList();
            }
            if (File.Exists("/proc/cpuinfo"))
            {
                var lines = File.ReadAllLines("/proc/cpuinfo");
                string Value(string key) => lines.FirstOrDefault(l => l.StartsWith(key))?.Split(':', 2)[1].Trim();
                var sockets = lines.Where(l => l.StartsWith("physical id")).Distinct().Count();
                uint.TryParse(Value("cpu cores"), out var cores);
                return Enumerable.Range(0, Math.Max(1, sockets)).Select(_ => new CPU { Name = Value("model name"), NumberOfCores = includeCores ? cores : 0 }).ToList();
            }
            return [new CPU { Name = RuntimeInformation.ProcessArchitecture.ToString(), NumberOfCores = (uint)Environment.ProcessorCount }];
        }

        public static MemoryStatus GetMemoryStatus()
        {
            var info = GC.GetGCMemoryInfo();
            var status = new MemoryStatus { TotalPhysical = (ulong)info.TotalAvailableMemoryBytes };
            if (File.Exists("/proc/meminfo"))
            {
                var line = File.ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemAvailable:"));
                if (line != null && ulong.TryParse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1], out var kb))
                    status.AvailablePhysical = kb * 1024;
            }
            else
            {
                status.AvailablePhysical = status.TotalPhysical - (ulong)info.MemoryLoadBytes;
            }
            return status;
        }
    }
}
