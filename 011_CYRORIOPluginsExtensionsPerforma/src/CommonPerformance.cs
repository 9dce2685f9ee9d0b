/*
 * Samples a fixed set of system-wide Windows performance counters covering processor time, memory,
 * paging file, physical disk, process totals and scheduler activity. The constructor opens
 * twenty-three counters through the inherited CreatePerformanceCounter and stores each one in a
 * property that JSON serialization skips. Each counter is paired with a descriptor property that
 * calls the inherited CreateDescriptor on every read, so reading or serializing an instance takes
 * fresh readings rather than returning stored values. DateTime is also evaluated on each access
 * and reports local time.
 */
using System;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace CYRORIO.Plugins.Extensions.PerformanceCounters
{
    /// <summary>
    /// This class is used to access to the Common performance counters.
    /// </summary>
    public class CommonPerformance : PerformanceCounterExplorer
    {
        /// <summary>
        /// Initialize a new instance of the class.
        /// </summary>
        /// <param name="common">Object that gives access to the dependency injection and the global application logger.</param>
        public CommonPerformance(Root.Common common) : base(common)
        {
            // The "_Total" instance of the Processor category aggregates all logical processors,
            // so these four counters give whole-machine figures rather than per-core ones.
            PercentProcessorTimeCounter = CreatePerformanceCounter("Processor", "% Processor Time", "_Total");
            PercentPrivilegedTimeCounter = CreatePerformanceCounter("Processor", "% Privileged Time", "_Total");
            PercentInterruptTimeCounter = CreatePerformanceCounter("Processor", "% Interrupt Time", "_Total");
            PercentDPCTimeCounter = CreatePerformanceCounter("Processor", "% DPC Time", "_Total");
            // Memory is a single-instance category, so no instance name is passed. Available
            // MBytes is in megabytes, while the other Memory counters below report bytes or a
            // percentage.
            MemoryAvailableMBytesCounter = CreatePerformanceCounter("Memory", "Available MBytes");
            MemoryCommittedBytesCounter = CreatePerformanceCounter("Memory", "Committed Bytes");
            MemoryCommitLimitCounter = CreatePerformanceCounter("Memory", "Commit Limit");
            // % Committed Bytes In Use is Committed Bytes divided by Commit Limit, the two
            // counters opened just above, expressed as a percentage.
            MemoryCommittedBytesInUseCounter = CreatePerformanceCounter("Memory", "% Committed Bytes In Use");
            MemoryPoolPagedBytesCounter = CreatePerformanceCounter("Memory", "Pool Paged Bytes");
            MemoryPoolNonpagedBytesCounter = CreatePerformanceCounter("Memory", "Pool Nonpaged Bytes");
            MemoryCacheBytesCounter = CreatePerformanceCounter("Memory", "Cache Bytes");
            PagingFilePercentUsageCounter = CreatePerformanceCounter("Paging File", "% Usage", "_Total");
            // PhysicalDisk "_Total" combines all physical disks. No per-disk instances are opened
            // in this class.
            PhysicalDiskAvgDiskQueueLengthCounter = CreatePerformanceCounter("PhysicalDisk", "Avg. Disk Queue Length", "_Total");
            PhysicalDiskDiskReadBytesPerSecCounter = CreatePerformanceCounter("PhysicalDisk", "Disk Read Bytes/sec", "_Total");
            PhysicalDiskDiskWriteBytesPerSecCounter = CreatePerformanceCounter("PhysicalDisk", "Disk Write Bytes/sec", "_Total");
            // The Avg. Disk sec/Read and sec/Write counters report seconds per operation, so a
            // reading of 0.005 means 5 ms.
            PhysicalDiskAvgDiskSecReadCounter = CreatePerformanceCounter("PhysicalDisk", "Avg. Disk sec/Read", "_Total");
            PhysicalDiskAvgDiskSecWriteCounter = CreatePerformanceCounter("PhysicalDisk", "Avg. Disk sec/Write", "_Total");
            PhysicalDiskPercentDiskTimeCounter = CreatePerformanceCounter("PhysicalDisk", "% Disk Time", "_Total");
            // In the Process category, "_Total" combines every running process, so these are
            // system-wide handle and thread counts.
            ProcessHandleCountCounter = CreatePerformanceCounter("Process", "Handle Count", "_Total");
            ProcessThreadCountCounter = CreatePerformanceCounter("Process", "Thread Count", "_Total");
            // System is a single-instance category, so these three counters are opened without an
            // instance name.
            SystemContextSwitchesPerSecCounter = CreatePerformanceCounter("System", "Context Switches/sec");
            SystemSystemCallsPerSecCounter = CreatePerformanceCounter("System", "System Calls/sec");
            SystemProcessorQueueLengthCounter = CreatePerformanceCounter("System", "Processor Queue Length");

            // The resulting string is discarded. The call still reads every public property that
            // is not marked JsonIgnore, so each descriptor getter, and through it CreateDescriptor
            // for every counter, runs once during construction. Any exception from those getters
            // or from serialization propagates out of the constructor.
            _ = System.Text.Json.JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Local Date and Time.
        /// </summary>
        public DateTime DateTime => DateTime.Now;

        /// <summary>
        /// The raw PerformanceCounter is excluded from JSON, and only the descriptor built from it
        /// is serialized. The setter is public, so replacing the counter changes what the paired
        /// descriptor reads next.
        /// </summary>
        [JsonIgnore]
        public PerformanceCounter PercentProcessorTimeCounter { get; set; }
        /// <summary>
        /// This property is expression-bodied, so every access calls CreateDescriptor again and
        /// yields a new descriptor object. Nothing is cached between reads.
        /// </summary>
        public PerformanceCounterDescriptor PercentProcessorTime => CreateDescriptor(PercentProcessorTimeCounter);
        
        [JsonIgnore]
        public PerformanceCounter PercentPrivilegedTimeCounter { get; set; }
        public PerformanceCounterDescriptor PercentPrivilegedTime => CreateDescriptor(PercentPrivilegedTimeCounter);

        [JsonIgnore]
        public PerformanceCounter PercentInterruptTimeCounter { get; set; }
        public PerformanceCounterDescriptor PercentInterruptTime => CreateDescriptor(PercentInterruptTimeCounter);

        [JsonIgnore]
        public PerformanceCounter PercentDPCTimeCounter { get; set; }
        public PerformanceCounterDescriptor PercentDPCTime => CreateDescriptor(PercentDPCTimeCounter);

        [JsonIgnore]
        public PerformanceCounter MemoryAvailableMBytesCounter { get; set; }
        /// <summary>
        /// This descriptor reports megabytes, unlike the byte-based memory descriptors around it,
        /// so consumers combining them must convert units first.
        /// </summary>
        public PerformanceCounterDescriptor MemoryAvailableMBytes => CreateDescriptor(MemoryAvailableMBytesCounter);

        [JsonIgnore]
        public PerformanceCounter MemoryCommittedBytesCounter { get; set; }
        public PerformanceCounterDescriptor MemoryCommittedBytes => CreateDescriptor(MemoryCommittedBytesCounter);

        [JsonIgnore]
        public PerformanceCounter MemoryCommitLimitCounter { get; set; }
        public PerformanceCounterDescriptor MemoryCommitLimit => CreateDescriptor(MemoryCommitLimitCounter);

        [JsonIgnore]
        public PerformanceCounter MemoryCommittedBytesInUseCounter { get; set; }
        public PerformanceCounterDescriptor MemoryCommittedBytesInUse => CreateDescriptor(MemoryCommittedBytesInUseCounter);

        [JsonIgnore]
        public PerformanceCounter MemoryPoolPagedBytesCounter { get; set; }
        public PerformanceCounterDescriptor MemoryPoolPagedBytes => CreateDescriptor(MemoryPoolPagedBytesCounter);

        [JsonIgnore]
        public PerformanceCounter MemoryPoolNonpagedBytesCounter { get; set; }
        public PerformanceCounterDescriptor MemoryPoolNonpagedBytes => CreateDescriptor(MemoryPoolNonpagedBytesCounter);

        [JsonIgnore]
        public PerformanceCounter MemoryCacheBytesCounter { get; set; }
        public PerformanceCounterDescriptor MemoryCacheBytes => CreateDescriptor(MemoryCacheBytesCounter);

        [JsonIgnore]
        public PerformanceCounter PagingFilePercentUsageCounter { get; set; }
        /// <summary>
        /// Paging File % Usage for "_Total" covers all page files together.
        /// </summary>
        public PerformanceCounterDescriptor PagingFilePercentUsage => CreateDescriptor(PagingFilePercentUsageCounter);

        [JsonIgnore]
        public PerformanceCounter PhysicalDiskAvgDiskQueueLengthCounter { get; set; }
        public PerformanceCounterDescriptor PhysicalDiskAvgDiskQueueLength => CreateDescriptor(PhysicalDiskAvgDiskQueueLengthCounter);

        [JsonIgnore]
        public PerformanceCounter PhysicalDiskDiskReadBytesPerSecCounter { get; set; }
        public PerformanceCounterDescriptor PhysicalDiskDiskReadBytesPerSec => CreateDescriptor(PhysicalDiskDiskReadBytesPerSecCounter);

        [JsonIgnore]
        public PerformanceCounter PhysicalDiskDiskWriteBytesPerSecCounter { get; set; }
        public PerformanceCounterDescriptor PhysicalDiskDiskWriteBytesPerSec => CreateDescriptor(PhysicalDiskDiskWriteBytesPerSecCounter);

        [JsonIgnore]
        public PerformanceCounter PhysicalDiskAvgDiskSecReadCounter { get; set; }
        public PerformanceCounterDescriptor PhysicalDiskAvgDiskSecRead => CreateDescriptor(PhysicalDiskAvgDiskSecReadCounter);

        [JsonIgnore]
        public PerformanceCounter PhysicalDiskAvgDiskSecWriteCounter { get; set; }
        public PerformanceCounterDescriptor PhysicalDiskAvgDiskSecWrite => CreateDescriptor(PhysicalDiskAvgDiskSecWriteCounter);

        [JsonIgnore]
        public PerformanceCounter PhysicalDiskPercentDiskTimeCounter { get; set; }
        public PerformanceCounterDescriptor PhysicalDiskPercentDiskTime => CreateDescriptor(PhysicalDiskPercentDiskTimeCounter);

        [JsonIgnore]
        public PerformanceCounter ProcessHandleCountCounter { get; set; }
        public PerformanceCounterDescriptor ProcessHandleCount => CreateDescriptor(ProcessHandleCountCounter);

        [JsonIgnore]
        public PerformanceCounter ProcessThreadCountCounter { get; set; }
        public PerformanceCounterDescriptor ProcessThreadCount => CreateDescriptor(ProcessThreadCountCounter);

        [JsonIgnore]
        public PerformanceCounter SystemContextSwitchesPerSecCounter { get; set; }
        public PerformanceCounterDescriptor SystemContextSwitchesPerSec => CreateDescriptor(SystemContextSwitchesPerSecCounter);

        [JsonIgnore]
        public PerformanceCounter SystemSystemCallsPerSecCounter { get; set; }
        public PerformanceCounterDescriptor SystemSystemCallsPerSec => CreateDescriptor(SystemSystemCallsPerSecCounter);

        [JsonIgnore]
        public PerformanceCounter SystemProcessorQueueLengthCounter { get; set; }
        /// <summary>
        /// This is the last counter and descriptor pair. Adding a counter takes both a
        /// CreatePerformanceCounter call in the constructor and a JsonIgnore counter property with
        /// its descriptor property, following this pattern.
        /// </summary>
        public PerformanceCounterDescriptor SystemProcessorQueueLength => CreateDescriptor(SystemProcessorQueueLengthCounter);
    }
}
