/*
 * Task record for one computer, with start and optional end time, state, actions, result and
 * error. State and Actions serialize as enum names, while SourceMode has no converter and
 * serializes as a number.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CYRORIO.Control.Models.Enums;

namespace CYRORIO.Control.Models
{
	public class Task
	{
		public string Hid { get; set; }
		public string Tz { get; set; }
		public Guid TaskGuid { get; set; }

		public SourceMode SourceMode { get; set; }

		public bool Forced { get; set; }

		public DateTimeOffset DateStart { get; set; }
		public DateTimeOffset? DateEnd { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public TaskState State { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public TaskActions Actions { get; set; }

		public string Result { get; set; }
		public string Error { get; set; }
	}
}
