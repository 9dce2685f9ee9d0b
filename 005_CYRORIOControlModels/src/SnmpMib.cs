/*
 * MIB record whose error and skipped flags each pair with a text field; ErrorText, SkippedText and
 * DateUpdatedUtc map to snake_case JSON names.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Control.Models
{
	public class SnmpMib
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public bool Error { get; set; }
		[JsonProperty("error_text")]
		public string ErrorText { get; set; }
		public bool Skipped { get; set; }
		[JsonProperty("skipped_text")]
		public string SkippedText { get; set; }

		[JsonProperty("date_updated_utc")]
		public DateTime DateUpdatedUtc { get; set; }
	}
}
