/*
 * Builds a compact snapshot of machine load: total CPU time, RAM used and total, disk read and
 * write throughput, and network receive and send rates. The constructor opens whole-machine
 * counters, then enumerates the PhysicalDisk and Processor instances and creates one
 * HDDCommonCounters or CPUCommonCounters object per instance other than "_Total". GetInfo copies
 * each "_Total" descriptor and attaches the per-instance descriptors to it as children. It returns
 * these together with RAM figures read from WMI and network rates from the NetworkMonitor created
 * at construction. Every descriptor property is recomputed on each read.
 */
using CYRORIO.Plugins.Extensions.NetworkMon;
using CYRORIO.Root;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Text.Json.Serialization;
using WMIHelper;

namespace CYRORIO.Plugins.Extensions.PerformanceCounters
{
    /// <summary>
    /// This class is used to access to the Common performance counters.
    /// </summary>
    public class CommonPerformanceSummary : PerformanceCounterExplorer
    {
        /// <summary>
        /// Holds one counter set per disk, filled by the constructor. GetInfo reads these to add
        /// one child per disk under the disk-throughput totals.
        /// </summary>
        private readonly List<HDDCommonCounters> _HDDs = new List<HDDCommonCounters>();
        /// <summary>
        /// Holds one counter set per Processor instance other than "_Total". GetInfo adds each one
        /// as a child of the CPU total.
        /// </summary>
        private readonly List<CPUCommonCounters> _CPUs = new List<CPUCommonCounters>();

        /// <summary>
        /// Initialize a new instance of the class.
        /// </summary>
        /// <param name="common">Object that gives access to the dependency injection and the global application logger.</param>
        public CommonPerformanceSummary(Common common) : base(common)
        {
            // This must be assigned before the serialization at the end of the constructor and
            // before any GetInfo call, because the network descriptor properties read
            // this.NetworkMonitor directly. This instance is passed to it as its argument.
            this.NetworkMonitor = new Extensions.NetworkMon.NetworkMonitor(this);
            PercentProcessorTimeCounter = CreatePerformanceCounter("Processor", "% Processor Time", "_Total");
            MemoryAvailableMBytesCounter = CreatePerformanceCounter("Memory", "Available MBytes");
            PhysicalDiskDiskReadBytesPerSecCounter = CreatePerformanceCounter("PhysicalDisk", "Disk Read Bytes/sec", "_Total");
            PhysicalDiskDiskWriteBytesPerSecCounter = CreatePerformanceCounter("PhysicalDisk", "Disk Write Bytes/sec", "_Total");
            try
            {
                this._HDDs.Clear();
                // A separate explorer, given this object as its Common, is used here only to list
                // the category's instance names.
                var HDDInstances = new PerformanceCounterExplorer(this).GetInstancesNames("PhysicalDisk");
                // If an exception occurs partway through this loop, the disks added before it stay
                // in the list, and GetInfo reports only those.
                foreach (var instance in HDDInstances)
                {
                    // The "_Total" instance is already read by the PhysicalDisk read and write
                    // counters above, so it is left out of the per-disk list to avoid a duplicate
                    // child.
                    if (instance != "_Total")
                        this._HDDs.Add(new HDDCommonCounters("PhysicalDisk", instance, this));
                }
            }
            catch (Exception ex)
            {
                // A failure here is recorded rather than thrown, so the processor enumeration
                // below still runs and construction completes.
                InitializationErrorRegister("Error while trying to initialize performance counters in the 'Physical Disk' category", ex);
            }
            try
            {
                this._CPUs.Clear();
                var CPUInstances = new PerformanceCounterExplorer(this).GetInstancesNames("Processor");
                foreach (var instance in CPUInstances)
                {
                    // On a machine with logical processors "0" and "1", Processor lists "0", "1"
                    // and "_Total", which gives two CPUCommonCounters entries.
                    if (instance != "_Total")
                        this._CPUs.Add(new CPUCommonCounters("Processor", instance, this));
                }
            }
            catch (Exception ex)
            {
                InitializationErrorRegister("Error while trying to initialize performance counters in the 'CPU' category", ex);
            }

            // The string is discarded. Serializing reads every public property not marked
            // JsonIgnore, so both WMI queries, both network conversions and the NetworkMonitor
            // object's own properties are all evaluated once during construction.
            _ = System.Text.Json.JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Local Date and Time.
        /// </summary>
        public DateTime DateTime => DateTime.Now;

        [JsonIgnore]
        public PerformanceCounter PercentProcessorTimeCounter { get; set; }
        /// <summary>
        /// Besides the counter, this passes the name "ProcessorTime" and a description. GetInfo
        /// uses this descriptor as the starting copy for the CPU total.
        /// </summary>
        public PerformanceCounterDescriptor PercentProcessorTime => CreateDescriptor(PercentProcessorTimeCounter, "ProcessorTime", "CPU Usage (%)");

        [JsonIgnore]
        public PerformanceCounter MemoryAvailableMBytesCounter { get; set; }

        [JsonIgnore]
        public PerformanceCounter PhysicalDiskDiskReadBytesPerSecCounter { get; set; }
        public PerformanceCounterDescriptor PhysicalDiskDiskReadBytesPerSec => CreateDescriptor(PhysicalDiskDiskReadBytesPerSecCounter, "HDDRead", "HDD Read operations (bytes/sec)");

        [JsonIgnore]
        public PerformanceCounter PhysicalDiskDiskWriteBytesPerSecCounter { get; set; }
        public PerformanceCounterDescriptor PhysicalDiskDiskWriteBytesPerSec => CreateDescriptor(PhysicalDiskDiskWriteBytesPerSecCounter, "HDDWrite", "HDD Write operations (bytes/sec)");
        /// <summary>
        /// Each of these four properties builds a new descriptor on every read, with the fixed
        /// instance label "Common". The two RAM properties issue a WMI query each time they are
        /// read.
        /// </summary>
        public PerformanceCounterDescriptor UsedRAMKBytes => UsedRAMKBytesSource("UsedRAM", "Used RAM (KB)", "Common");
        public PerformanceCounterDescriptor TotalRAMKBytes => TotalRAMKBytesSource("TotalRAM", "Total RAM (KB)", "Common");
        public PerformanceCounterDescriptor TotalMBitReceivedPerSec => TotalMBitReceivedPerSecSource("NetworkReceived", "Network received data (Mbit/sec)", "Common");
        public PerformanceCounterDescriptor TotalMBitSentPerSec => TotalMbitSentPerSecSource("NetworkSent", "Network sent data (Mbit/sec)", "Common");
        public NetworkMonitor NetworkMonitor { get; set; }

        /// <summary>
        /// Gets a snap of this instance atributes commom to all monitored devices.
        /// </summary>
        public CommonPerformanceCountersList GetInfo()
        {
            // GetInfo fills its own new list below and returns that list, not the base list
            // started here.
            this.NewPerformanceCountersList();

            CommonPerformanceCountersList list = new CommonPerformanceCountersList();

            // The three cumulative descriptors start empty. CopyTo fills them from a fresh read of
            // the matching "_Total" property, and the per-instance readings are then added to
            // their Childs.
            var CPUPercentProcessorTimeCummulate = new PerformanceCounterDescriptor();
            var HDDPhysicalDiskDiskReadBytesPerSecCummulate = new PerformanceCounterDescriptor();
            var HDDPhysicalDiskDiskWriteBytesPerSecCummulate = new PerformanceCounterDescriptor();
            this.PercentProcessorTime.CopyTo(CPUPercentProcessorTimeCummulate);
            this.PhysicalDiskDiskReadBytesPerSec.CopyTo(HDDPhysicalDiskDiskReadBytesPerSecCummulate);
            this.PhysicalDiskDiskWriteBytesPerSec.CopyTo(HDDPhysicalDiskDiskWriteBytesPerSecCummulate);

            foreach (var CPU in this._CPUs)
            {
                // Each CPU.PercentProcessorTime read takes a new per-processor reading, so the
                // children are sampled after the total was copied.
                CPUPercentProcessorTimeCummulate.Childs.Add(CPU.PercentProcessorTime);
            }

            foreach (var HDD in this._HDDs)
            {
                // Read and write children are appended in the same order as _HDDs, so the nth
                // child of each total refers to the same disk.
                HDDPhysicalDiskDiskReadBytesPerSecCummulate.Childs.Add(HDD.PhysicalDiskDiskReadBytesPerSec);
                HDDPhysicalDiskDiskWriteBytesPerSecCummulate.Childs.Add(HDD.PhysicalDiskDiskWriteBytesPerSec);
            }

            // Entries are added in a fixed order: CPU, used RAM, total RAM, disk read, disk write,
            // network received, network sent. Add returns the list, which lets the calls chain.
            list
                .Add(CPUPercentProcessorTimeCummulate)
                .Add(this.UsedRAMKBytes)
                .Add(this.TotalRAMKBytes)
                .Add(HDDPhysicalDiskDiskReadBytesPerSecCummulate)
                .Add(HDDPhysicalDiskDiskWriteBytesPerSecCummulate)
                .Add(this.TotalMBitReceivedPerSec)
                .Add(this.TotalMBitSentPerSec);

            return list;
        }
        
        /// <summary>
        /// WMI's TotalVisibleMemorySize and FreePhysicalMemory are in kilobytes, so their
        /// difference is used RAM in KB. For example, 16,777,216 total minus 4,194,304 free gives
        /// 12,582,912. Only the first Win32_OperatingSystem object is read.
        /// </summary>
        public PerformanceCounterDescriptor UsedRAMKBytesSource(string name, string description, string instance)
        {
            var descriptor =  new PerformanceCounterDescriptor()
            {
                Name = name,
                Description = description,
                Instance = instance
            };

            // Any WMI failure is logged through Error, and the descriptor comes back with only
            // Name, Description and Instance set.
            try
            {
                using (var mc = new ManagementObjectSearcher("SELECT * From Win32_OperatingSystem"))
                {
                    using (var moc = mc.Get())
                    {
                        if (moc != null)
                        {
                            foreach (ManagementObject mo in moc)
                            {
                                if (mo != null)
                                {
                                    // Each ManagementObject is disposed as soon as it has been
                                    // read, and the break then stops enumeration after the first
                                    // one.
                                    using (mo)
                                    {
                                        var total = mo.GetPropertyInt64("TotalVisibleMemorySize");
                                        var free = mo.GetPropertyInt64("FreePhysicalMemory");
                                        // The difference of two integers is already a whole
                                        // number, so rounding to two decimals leaves it unchanged.
                                        descriptor.Value = Math.Round((double)(total - free), 2);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                base.Error(ex);
            }
            return descriptor;
        }
        /// <summary>
        /// Runs the same query as UsedRAMKBytesSource, separately, and reports
        /// TotalVisibleMemorySize in KB unchanged. Failures are handled the same way.
        /// </summary>
        public PerformanceCounterDescriptor TotalRAMKBytesSource(string name, string description, string instance)
        {
            var descriptor = new PerformanceCounterDescriptor()
            {
                Name = name,
                Description = description,
                Instance = instance
            };

            try
            {
                using (var mc = new ManagementObjectSearcher("SELECT * From Win32_OperatingSystem"))
                {
                    using (var moc = mc.Get())
                    {
                        if (moc != null)
                        {
                            foreach (ManagementObject mo in moc)
                            {
                                if (mo != null)
                                {
                                    using (mo)
                                    {
                                        var total = mo.GetPropertyInt64("TotalVisibleMemorySize");
                                        descriptor.Value = Math.Round((double)total, 2);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                base.Error(ex);
            }
            return descriptor;
        }
        /// <summary>
        /// Converts bytes per second to decimal megabits per second. For example, 1,250,000 B/s × 8
        /// / 1,000,000 gives 10 Mbit/s, and 12,345 B/s gives 0.09876, which rounds to 0.0988.
        /// </summary>
        public PerformanceCounterDescriptor TotalMBitReceivedPerSecSource(string name, string description, string instance)
        {
            var descriptor = new PerformanceCounterDescriptor()
            {
                Name = name,
                Description = description,
                Instance = instance,
                Value = this.NetworkMonitor.TotalBytesReceivedPerSec
            };
            descriptor.Value = Math.Round((descriptor.Value * 8) / 1000000, 4);
            return descriptor;
        }
        /// <summary>
        /// Applies the same bytes-to-Mbit conversion and four-decimal rounding to
        /// TotalBytesSentPerSec.
        /// </summary>
        public PerformanceCounterDescriptor TotalMbitSentPerSecSource(string name, string description, string instance)
        {
            var descriptor = new PerformanceCounterDescriptor()
            {
                Name = name,
                Description = description,
                Instance = instance,
                Value = this.NetworkMonitor.TotalBytesSentPerSec
            };
            descriptor.Value = Math.Round((descriptor.Value * 8) / 1000000, 4);
            return descriptor;
        }
    }
}
