/*
 * Describes, through NEST mapping attributes, an Elasticsearch document that wraps a typed payload
 * with identifiers, a timestamp and a header.
 */
using Nest;
using CYRORIO.Stat.Models.Data;
using System;

namespace CYRORIO.Stat.Models.Elastic
{
	public class DataContainer<T>
	{
		/// <summary>
		/// The lowercase normalizer indexes this keyword lowercased, so exact-match lookups on
		/// these ids ignore case.
		/// </summary>
		[PropertyName("Id")]
		[Keyword(Normalizer = "lowercase")]
		public string Id { get; set; }

		/// <summary>
		/// Mapped as a date in the strict_date_optional_time format, so the time-of-day part is
		/// optional.
		/// </summary>
		[Date(Name = "Time", Format = "strict_date_optional_time")]
		public DateTime Time { get; set; }

		[PropertyName("StorageGuid")]
		[Keyword(Normalizer = "lowercase")]
		public string StorageGuid { get; set; }

		[PropertyName("TaskId")]
		[Keyword(Normalizer = "lowercase")]
		public string TaskId { get; set; }

		[PropertyName("Header")]
		public HeaderData Header { get; set; }

		/// <summary>
		/// How this field is mapped depends on the concrete type supplied for T.
		/// </summary>
		[PropertyName("Data")]
		public T Data { get; set; }
	}
}
