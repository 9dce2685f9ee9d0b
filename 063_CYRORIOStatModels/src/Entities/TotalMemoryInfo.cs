/*
 * Describes memory totals as an Elasticsearch document tagged with stat type "memory", using three
 * 64-bit integer fields that support numeric ranges, sorting and sums.
 */
using Nest;
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities
{
	[StatType("memory", true, false)]
	public class TotalMemoryInfo
	{
		/// <summary>
		/// A long defaults to 0, so an unset size is indexed as 0, not as missing.
		/// </summary>
		[Number(NumberType.Long, Name = "HardwarePhysicalMemorySize")]
		public long HardwarePhysicalMemorySize { get; set; }

		[Number(NumberType.Long, Name = "HardwareVirtualMemorySize")]
		public long HardwareVirtualMemorySize { get; set; }

		[Number(NumberType.Long, Name = "FreePhysicalMemoryKb")]
		public long FreePhysicalMemoryKb { get; set; }


	}
}
