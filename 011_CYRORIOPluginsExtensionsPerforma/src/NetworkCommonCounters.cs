/*
 * Opens nine network counters for one caller-chosen category and instance, covering byte and
 * packet rates, output queue length, and discarded and error packets. Each counter sits in a
 * JSON-ignored property paired with a descriptor property that calls CreateDescriptor on every
 * read. GetInfo starts a new base counter list, serializes this object so that every descriptor
 * getter runs, and then returns the base list. The serialized text is not kept.
 */
using CYRORIO.Root;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace CYRORIO.Plugins.Extensions.PerformanceCounters
{
    /// <summary>
    /// This class is used to access to the Network Common performance counters.
    /// </summary>
    public class NetworkCommonCounters : PerformanceCounterExplorer
    {
        /// <summary>
        /// Initialize a new instance of the class.
        /// </summary>
        /// <param name="categoryName">Performance Counter's Category Name.</param>
        /// <param name="instanceName">Performance Counter's Instance Name.</param>
        /// <param name="common">Object that gives access to the dependency injection and the global application logger.</param>
        public NetworkCommonCounters(string categoryName, string instanceName, Common common) : base(common)
        {

            // Both names are stored before the counters are created, because every
            // CreatePerformanceCounter call below reads them. Here the category itself comes from
            // the caller rather than being fixed.
            this.InstanceName = instanceName;
            this.CategoryName = categoryName;
            BytesReceivedPerSecCounter = CreatePerformanceCounter(this.CategoryName, "Bytes Received/sec", this.InstanceName);
            BytesSentPerSecCounter = CreatePerformanceCounter(this.CategoryName, "Bytes Sent/sec", this.InstanceName);
            PacketsReceivedPerSecCounter = CreatePerformanceCounter(this.CategoryName, "Packets Received/sec", this.InstanceName);
            PacketsSentPerSecCounter = CreatePerformanceCounter(this.CategoryName, "Packets Sent/sec", this.InstanceName);
            OutputQueueLengthCounter = CreatePerformanceCounter(this.CategoryName, "Output Queue Length", this.InstanceName);
            // The four discard and error counters have no "/sec" in their names, unlike the four
            // rate counters above.
            PacketsReceivedDiscardedCounter = CreatePerformanceCounter(this.CategoryName, "Packets Received Discarded", this.InstanceName);
            PacketsReceivedErrorsCounter = CreatePerformanceCounter(this.CategoryName, "Packets Received Errors", this.InstanceName);
            PacketsOutboundDiscardedCounter = CreatePerformanceCounter(this.CategoryName, "Packets Outbound Discarded", this.InstanceName);
            PacketsOutboundErrorsCounter = CreatePerformanceCounter(this.CategoryName, "Packets Outbound Errors", this.InstanceName);
        }

        /// <summary>
        /// Instance Name.
        /// </summary>
        public string InstanceName { get; }

        /// <summary>
        /// Category Name.
        /// </summary>
        public string CategoryName { get; }

        /// <summary>
        /// The raw counter is kept out of JSON, and only its descriptor is serialized.
        /// </summary>
        [JsonIgnore]
        public PerformanceCounter BytesReceivedPerSecCounter { get; set; }
        /// <summary>
        /// No name or description is passed here, so the descriptor's labels come from
        /// CreateDescriptor alone.
        /// </summary>
        public PerformanceCounterDescriptor BytesReceivedPerSec => CreateDescriptor(BytesReceivedPerSecCounter);

        [JsonIgnore]
        public PerformanceCounter BytesSentPerSecCounter { get; set; }
        public PerformanceCounterDescriptor BytesSentPerSec => CreateDescriptor(BytesSentPerSecCounter);

        [JsonIgnore]
        public PerformanceCounter PacketsReceivedPerSecCounter { get; set; }
        public PerformanceCounterDescriptor PacketsReceivedPerSec => CreateDescriptor(PacketsReceivedPerSecCounter);

        [JsonIgnore]
        public PerformanceCounter PacketsSentPerSecCounter { get; set; }
        public PerformanceCounterDescriptor PacketsSentPerSec => CreateDescriptor(PacketsSentPerSecCounter);

        [JsonIgnore]
        public PerformanceCounter OutputQueueLengthCounter { get; set; }
        public PerformanceCounterDescriptor OutputQueueLength => CreateDescriptor(OutputQueueLengthCounter);

        [JsonIgnore]
        public PerformanceCounter PacketsReceivedDiscardedCounter { get; set; }
        public PerformanceCounterDescriptor PacketsReceivedDiscarded => CreateDescriptor(PacketsReceivedDiscardedCounter);

        [JsonIgnore]
        public PerformanceCounter PacketsReceivedErrorsCounter { get; set; }
        public PerformanceCounterDescriptor PacketsReceivedErrors => CreateDescriptor(PacketsReceivedErrorsCounter);

        [JsonIgnore]
        public PerformanceCounter PacketsOutboundDiscardedCounter { get; set; }
        public PerformanceCounterDescriptor PacketsOutboundDiscarded => CreateDescriptor(PacketsOutboundDiscardedCounter);
        [JsonIgnore]
        public PerformanceCounter PacketsOutboundErrorsCounter { get; set; }
        public PerformanceCounterDescriptor PacketsOutboundErrors => CreateDescriptor(PacketsOutboundErrorsCounter);

        /// <summary>
        /// Gets a snap of the Network Performance Counters.
        /// </summary>
        public CommonPerformanceCountersList GetInfo()
        {
            // GetInfo's result comes from the base list read after serialization, not from the
            // serialized string, which is discarded. The three calls must stay in this order.
            this.NewPerformanceCountersList();

            _ = System.Text.Json.JsonSerializer.Serialize(this);

            return this.GetPerformanceCountersList();
        }
    }
}
