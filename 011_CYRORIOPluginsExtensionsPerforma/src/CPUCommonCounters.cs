using CYRORIO.Root;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace CYRORIO.Plugins.Extensions.PerformanceCounters
{
    /// <summary>
    /// This class is used to access to the CPU Common performance counters.
    /// </summary>
    public class CPUCommonCounters : PerformanceCounterExplorer
    {

        /// <summary>
        /// Initialize a new instance of the class.
        /// </summary>
        /// <param name="categoryName">Performance Counter's Category Name.</param>
        /// <param name="instanceName">Performance Counter's Instance Name.</param>
        /// <param name="common">Object that gives access to the dependency injection and the global application logger.</param>
        public CPUCommonCounters(string categoryName, string instanceName, Common common) : base(common)
        {
            // The instance name must be set before the counter is created, because the counter is
            // bound to it.
            this.InstanceName = instanceName;
            this.CategoryName = categoryName;
            // The category is fixed to "Processor" whatever categoryName holds. The category name
            // is only stored.
            PercentProcessorTimeCounter = CreatePerformanceCounter("Processor", "% Processor Time", this.InstanceName);

            // The JSON text is discarded. Serializing runs the descriptor getter once during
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
        public PerformanceCounter PercentProcessorTimeCounter { get; set; }
        /// <summary>
        /// The descriptor uses the same name and description as the total CPU entry, so children
        /// are told apart by instance.
        /// </summary>
        public PerformanceCounterDescriptor PercentProcessorTime => CreateDescriptor(PercentProcessorTimeCounter, "ProcessorTime", "CPU Usage (%)");
    }
}
