/*
 * An antivirus product's state, registered as stat type "antivirus" with storage enabled, so
 * StatHelper finds it by reflection and GetStatTypes(true) includes it. The Nest attributes map
 * each property to an Elasticsearch field of the same name, and the string fields are keywords
 * with a lowercase normalizer so exact-match queries ignore case.
 */
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities
{
	[StatType("antivirus", storage: true)]
	public class AntivirusInfo
	{
		[Nest.Keyword(Normalizer = "lowercase")]
		[Nest.PropertyName(nameof(DisplayName))]
		public string DisplayName { get; set; }

		[Nest.Keyword(Normalizer = "lowercase")]
		[Nest.PropertyName(nameof(InstanceGuid))]
		public string InstanceGuid { get; set; }

		[Nest.Keyword(Normalizer = "lowercase")]
		[Nest.PropertyName(nameof(PathToSignedProductExe))]
		public string PathToSignedProductExe { get; set; }

		[Nest.Keyword(Normalizer = "lowercase")]
		[Nest.PropertyName(nameof(PathToSignedReportingExe))]
		public string PathToSignedReportingExe { get; set; }

		/// <summary>
		/// Mapped as long rather than integer because a uint can reach 4294967295, which is past
		/// the signed 32-bit range.
		/// </summary>
		[Nest.Number(Nest.NumberType.Long, Name = nameof(ProductState))]
		public uint ProductState { get; set; }

		[Nest.Keyword(Normalizer = "lowercase")]
		[Nest.PropertyName(nameof(TimeStamp))]
		public string TimeStamp { get; set; }

		[Nest.Number(Nest.NumberType.Byte, Name = nameof(Type))]
		public DefenderType Type { get; set; }

		/// <summary>
		/// NullValue indexes a missing or null field as false.
		/// </summary>
		[Nest.Boolean(Name = nameof(Enabled), NullValue = false)]
		public bool Enabled { get; set; }

		[Nest.Boolean(Name = nameof(UpToDate),NullValue = false)]
		public bool UpToDate { get; set; }

		[Nest.Boolean(Name = nameof(AutoUpdate), NullValue = false)]
		public bool AutoUpdate { get; set; }

		[Nest.Boolean(Name = nameof(Managed), NullValue = false)]
		public bool Managed { get; set; }

		[Nest.Boolean(Name = nameof(CanUpdate), NullValue = false)]
		public bool CanUpdate { get; set; }

		[Nest.Boolean(Name = nameof(CanScan), NullValue = false)]
		public bool CanScan { get; set; }
	}
}
