using CYRORIO.Root;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace CYRORIO.Plugins.Extensions.PerformanceCounters
{
    /// <summary>
    /// This class is used to access to the HDD Common performance counters.
    /// </summary>
    public class HDDCommonCounters : PerformanceCounterExplorer
    {
        /// <summary>
        /// Initialize a new instance of the class.
        /// </summary>
        /// <param name="categoryName">Performance Counter's Category Name.</param>
        /// <param name="instanceName">Performance Counter's Instance Name.</param>
        /// <param name="common">Object that gives access to the dependency injection and the global application logger.</param>
        public HDDCommonCounters(string categoryName, string instanceName, Common common) : base(common)
        {
            // The instance name must be set before the counters are created, because both counters
            // are bound to it.
            this.InstanceName = instanceName;
            this.CategoryName = categoryName;
            // The category is fixed to "PhysicalDisk" whatever categoryName holds. The category
            // name is only stored.
            PhysicalDiskDiskReadBytesPerSecCounter = CreatePerformanceCounter("PhysicalDisk", "Disk Read Bytes/sec", this.InstanceName);
            PhysicalDiskDiskWriteBytesPerSecCounter = CreatePerformanceCounter("PhysicalDisk", "Disk Write Bytes/sec", this.InstanceName);

            // The JSON text is discarded. Serializing runs both descriptor getters once during
            // construction.
            _ = System.Text.Json.JsonSerializer.Serialize(this);
        }


        /// <summary>
        /// Instance Name.
        /// </summary>
        public string InstanceName { get; }

        /// <summary>
        /// Category Name.
        /// </summary>
        public string CategoryName { get; }

        [JsonIgnore]
        public PerformanceCounter PhysicalDiskDiskReadBytesPerSecCounter { get; set; }
        /// <summary>
        /// The name and description match the total disk read entry, so children are told apart by
        /// instance.
        /// </summary>
        public PerformanceCounterDescriptor PhysicalDiskDiskReadBytesPerSec => CreateDescriptor(PhysicalDiskDiskReadBytesPerSecCounter, "HDDRead", "HDD Read operations (bytes/sec)");

        [JsonIgnore]
        public PerformanceCounter PhysicalDiskDiskWriteBytesPerSecCounter { get; set; }
        /// <summary>
        /// The name and description match the total disk write entry, so children are told apart by
        /// instance.
        /// </summary>
        public PerformanceCounterDescriptor PhysicalDiskDiskWriteBytesPerSec => CreateDescriptor(PhysicalDiskDiskWriteBytesPerSecCounter, "HDDWrite", "HDD Write operations (bytes/sec)");
    }
}
