/*
 * Per-computer task registration covering identity, timing, progress, state and actions. DateStart
 * is non-nullable, while DateNext and DateEnd may be null. State and Actions serialize as enum
 * names, and SourceMode serializes as a number.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CYRORIO.Control.Models.Enums;

namespace CYRORIO.Control.Models
{
	public class RegisterTaskData
	{
		public string Hid { get; set; }
		public string ComputerName { get; set; }

		public string Tz { get; set; }

		public SourceMode SourceMode { get; set; }

		public bool Forced { get; set; }

		public DateTimeOffset DateStart { get; set; }
		public DateTimeOffset? DateNext { get; set; }
		public DateTimeOffset? DateEnd { get; set; }

		public byte Progress { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public TaskState State { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public TaskActions Actions { get; set; }
	}
}
