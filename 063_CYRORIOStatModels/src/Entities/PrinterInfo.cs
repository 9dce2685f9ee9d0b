/*
 * Describes one printer as an Elasticsearch document tagged with stat type "printer". Each
 * property is a string mapped as a keyword field under its own name and passed through the
 * "lowercase" normalizer, so codes, times and flags are matched as exact terms.
 */
using Nest;
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities
{
	[StatType("printer", true, false)]
	public class PrinterInfo
	{
		[PropertyName("Name")]
		[Keyword(Normalizer = "lowercase")]
		public string Name { get; set; }

		[PropertyName("PrinterStatus")]
		[Keyword(Normalizer = "lowercase")]
		public string PrinterStatus { get; set; }

		[PropertyName("Status")]
		[Keyword(Normalizer = "lowercase")]
		public string Status { get; set; }

		[PropertyName("StatusInfo")]
		[Keyword(Normalizer = "lowercase")]
		public string StatusInfo { get; set; }

		[PropertyName("DetectedErrorState")]
		[Keyword(Normalizer = "lowercase")]
		public string DetectedErrorState { get; set; }

		/// <summary>
		/// Held as text here, unlike the typed ConfigManagerError on PnpDeviceInfo, so numeric
		/// comparisons on it need parsing first.
		/// </summary>
		[PropertyName("ConfigManagerErrorCode")]
		[Keyword(Normalizer = "lowercase")]
		public string ConfigManagerErrorCode { get; set; }

		[PropertyName("ShareName")]
		[Keyword(Normalizer = "lowercase")]
		public string ShareName { get; set; }

		[PropertyName("SystemName")]
		[Keyword(Normalizer = "lowercase")]
		public string SystemName { get; set; }

		[PropertyName("DriverName")]
		[Keyword(Normalizer = "lowercase")]
		public string DriverName { get; set; }

		[PropertyName("DeviceID")]
		[Keyword(Normalizer = "lowercase")]
		public string DeviceID { get; set; }

		[PropertyName("Location")]
		[Keyword(Normalizer = "lowercase")]
		public string Location { get; set; }

		/// <summary>
		/// Stored as a keyword string, so time ranges and ordering are compared as text.
		/// </summary>
		[PropertyName("TimeOfLastReset")]
		[Keyword(Normalizer = "lowercase")]
		public string TimeOfLastReset { get; set; }

		/// <summary>
		/// A keyword code sorts lexically, e.g. "10" before "9".
		/// </summary>
		[PropertyName("LastErrorCode")]
		[Keyword(Normalizer = "lowercase")]
		public string LastErrorCode { get; set; }

		/// <summary>
		/// A string rather than a boolean, so a term query must match the stored text, not true or
		/// false.
		/// </summary>
		[PropertyName("ErrorCleared")]
		[Keyword(Normalizer = "lowercase")]
		public string ErrorCleared { get; set; }

		[PropertyName("ErrorDescription")]
		[Keyword(Normalizer = "lowercase")]
		public string ErrorDescription { get; set; }
	}
}
