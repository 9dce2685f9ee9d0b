/*
 * Describes a virtual machine's state as an Elasticsearch document tagged with stat type "hyperv".
 * Every property, including counts, loads, times and memory figures, is a string mapped as a
 * keyword field named after the property and passed through the "lowercase" normalizer. Values are
 * therefore matched, sorted and aggregated as whole exact terms rather than searched as text or
 * compared as numbers.
 */
using Nest;
using Newtonsoft.Json;
using CYRORIO.Stat.Models.Attributes;
using System;


namespace CYRORIO.Stat.Models.Entities
{
	[StatType("hyperv", true, false)]

	public class HyperVDataInfo
	{
		/// <summary>
		/// The normalizer applies to indexed terms and to term queries on the field, while the
		/// stored source keeps the original casing of the value.
		/// </summary>
		[PropertyName("Address")]
		[Keyword(Normalizer = "lowercase")]
		public string Address { get; set; }
		[PropertyName("LastStateRequestResult")]
		[Keyword(Normalizer = "lowercase")]
		public string LastStateRequestResult { get; set; }
		[PropertyName("Name")]
		[Keyword(Normalizer = "lowercase")]
		public string Name { get; set; }
		[PropertyName("ElementName")]
		[Keyword(Normalizer = "lowercase")]
		public string ElementName { get; set; }
		/// <summary>
		/// A keyword string, not a date: range queries and sorting compare characters, so the
		/// result depends on the text format of the time.
		/// </summary>
		[PropertyName("CreationTime")]
		[Keyword(Normalizer = "lowercase")]
		public string CreationTime { get; set; }
		[PropertyName("Notes")]
		[Keyword(Normalizer = "lowercase")]
		public string Notes { get; set; }
		/// <summary>
		/// Sorted lexically as a keyword, so "16" comes before "4"; numeric range queries and
		/// average or sum aggregations do not apply.
		/// </summary>
		[PropertyName("NumberOfProcessors")]
		[Keyword(Normalizer = "lowercase")]
		public string NumberOfProcessors { get; set; }

		[PropertyName("AllocatedGPU")]
		[Keyword(Normalizer = "lowercase")]
		public string AllocatedGPU { get; set; }
		[PropertyName("VirtualSwitchNames")]
		[Keyword(Normalizer = "lowercase")]
		public string VirtualSwitchNames { get; set; }
		[PropertyName("Version")]
		[Keyword(Normalizer = "lowercase")]
		public string Version { get; set; }
		[PropertyName("Shielded")]
		[Keyword(Normalizer = "lowercase")]
		public string Shielded { get; set; }
		[PropertyName("EnabledState")]
		[Keyword(Normalizer = "lowercase")]
		public string EnabledState { get; set; }

		/// <summary>
		/// Like the other figures here, the load is text, so an aggregation can count distinct
		/// values but not average them.
		/// </summary>
		[PropertyName("ProcessorLoad")]
		[Keyword(Normalizer = "lowercase")]
		public string ProcessorLoad { get; set; }

		/// <summary>
		/// The whole history is one keyword term; a value longer than Lucene's 32766-byte term
		/// limit makes the document fail to index.
		/// </summary>
		[PropertyName("ProcessorLoadHistory")]
		[Keyword(Normalizer = "lowercase")]
		public string ProcessorLoadHistory { get; set; }
		[PropertyName("MemoryUsage")]
		[Keyword(Normalizer = "lowercase")]
		public string MemoryUsage { get; set; }

		[PropertyName("Heartbeat")]
		[Keyword(Normalizer = "lowercase")]
		public string Heartbeat { get; set; }
		[PropertyName("Uptime")]
		[Keyword(Normalizer = "lowercase")]
		public string Uptime { get; set; }

		[PropertyName("GuestOperatingSystem")]
		[Keyword(Normalizer = "lowercase")]
		public string GuestOperatingSystem { get; set; }

		[PropertyName("Snapshots")]
		[Keyword(Normalizer = "lowercase")]
		public string Snapshots { get; set; }
		[PropertyName("AsynchronousTasks")]
		[Keyword(Normalizer = "lowercase")]
		public string AsynchronousTasks { get; set; }

		[PropertyName("HealthState")]
		[Keyword(Normalizer = "lowercase")]
		public string HealthState { get; set; }

		[PropertyName("OperationalStatus")]
		[Keyword(Normalizer = "lowercase")]
		public string OperationalStatus { get; set; }

		[PropertyName("StatusDescriptions")]
		[Keyword(Normalizer = "lowercase")]
		public string StatusDescriptions { get; set; }

		/// <summary>
		/// Memory figures are strings, so comparing MemoryAvailable with MemoryUsage needs parsing
		/// on the client side.
		/// </summary>
		[PropertyName("MemoryAvailable")]
		[Keyword(Normalizer = "lowercase")]
		public string MemoryAvailable { get; set; }
		[PropertyName("AvailableMemoryBuffer")]
		[Keyword(Normalizer = "lowercase")]
		public string AvailableMemoryBuffer { get; set; }
		[PropertyName("ReplicationMode")]
		[Keyword(Normalizer = "lowercase")]
		public string ReplicationMode { get; set; }
		[PropertyName("ReplicationState")]
		[Keyword(Normalizer = "lowercase")]
		public string ReplicationState { get; set; }
		[PropertyName("ReplicationHealthTestReplicaSystem")]
		[Keyword(Normalizer = "lowercase")]
		public string ReplicationHealthTestReplicaSystem { get; set; }

		[PropertyName("ApplicationHealth")]
		[Keyword(Normalizer = "lowercase")]
		public string ApplicationHealth { get; set; }
		[PropertyName("SwapFilesInUse")]
		[Keyword(Normalizer = "lowercase")]
		public string SwapFilesInUse { get; set; }
		[PropertyName("IntegrationServicesVersionState")]
		[Keyword(Normalizer = "lowercase")]
		public string IntegrationServicesVersionState { get; set; }
		[PropertyName("MemorySpansPhysicalNumaNodes")]
		[Keyword(Normalizer = "lowercase")]
		public string MemorySpansPhysicalNumaNodes { get; set; }
		/// <summary>
		/// Separate from EnabledState and indexed the same way, as a lowercase-normalized keyword.
		/// </summary>
		[PropertyName("OtherEnabledState")]
		[Keyword(Normalizer = "lowercase")]
		public string OtherEnabledState { get; set; }
	}
}
