/*
 * Describes one hardware device as an Elasticsearch document tagged with stat type "hardware".
 * String properties are lowercase-normalized keyword fields, the error property is typed, and a
 * DataDeleted boolean carries the deletion flag.
 */
using Nest;
using System;
using CYRORIO.Stat.Models.Attributes;
using CYRORIO.Stat.Models.Interfaces;

namespace CYRORIO.Stat.Models.Entities
{
	[StatType("hardware", true, false)]
	public class PnpDeviceInfo:ISupportDataDeleted
	{
		/// <summary>
		/// Only the field name is set, so NEST infers the mapping from the ConfigManagerError type.
		/// </summary>
		[PropertyName("ConfigManagerError")]
		public ConfigManagerError ConfigManagerError { get; set; }
		[PropertyName("Manufacturer")]
		[Keyword(Normalizer = "lowercase")]
		public string Manufacturer { get; set; }
		[PropertyName("Name")]
		[Keyword(Normalizer = "lowercase")]
		public string Name { get; set; }
		[PropertyName("PNPClass")]
		[Keyword(Normalizer = "lowercase")]
		public string PNPClass { get; set; }
		[PropertyName("PNPDeviceID")]
		[Keyword(Normalizer = "lowercase")]
		public string PNPDeviceID { get; set; }
		[PropertyName("Present")]
		[Keyword(Normalizer = "lowercase")]
		public string Present { get; set; }
		[PropertyName("Status")]
		[Keyword(Normalizer = "lowercase")]
		public string Status { get; set; }
		[PropertyName("Service")]
		[Keyword(Normalizer = "lowercase")]
		public string Service { get; set; }
		/// <summary>
		/// Mapped as boolean with null_value false: a document where DataDeleted is null is indexed
		/// as false, so queries for false also match it.
		/// </summary>
		[Boolean(Name = "DataDeleted", NullValue = false)]
		public bool DataDeleted { get; set; }
	}
}
