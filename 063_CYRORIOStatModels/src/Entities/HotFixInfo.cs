/*
 * Describes one installed hotfix as an Elasticsearch document tagged with stat type "hotfix", each
 * string property mapped as a keyword field under its own name and passed through the "lowercase"
 * normalizer.
 */
using Nest;
using Newtonsoft.Json;
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities
{
	[StatType("hotfix", true, false)]
	public class HotFixInfo
	{
		[PropertyName("HotFixId")]
		[Keyword(Normalizer = "lowercase")]
		public string HotFixId { get; set; }
		[PropertyName("InstalledBy")]
		[Keyword(Normalizer = "lowercase")]
		public string InstalledBy { get; set; }
		/// <summary>
		/// Kept as a keyword string rather than a date, so sorting and range queries compare text,
		/// not time.
		/// </summary>
		[PropertyName("InstalledOn")]
		[Keyword(Normalizer = "lowercase")]
		public string InstalledOn { get; set; }
		[PropertyName("Description")]
		[Keyword(Normalizer = "lowercase")]
		public string Description { get; set; }
		[PropertyName("Caption")]
		[Keyword(Normalizer = "lowercase")]
		public string Caption { get; set; }
	}
}
