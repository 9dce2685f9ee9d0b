/*
 * Per-computer entry of a group task, covering identity, run timing, progress and outcome. State
 * and Actions serialize to JSON as enum names, while SourceMode serializes as a number. The Date
 * and OwnerDate values are nullable and stay null until set.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CYRORIO.Control.Models.Enums;

namespace CYRORIO.Control.Models
{
	public class GroupTaskComputer
	{
		public string Hid { get; set; }
		public string Name { get; set; }
		public string Tz { get; set; }
		public bool Disabled { get; set; }

		public SourceMode SourceMode { get; set; }
		public bool Forced { get; set; }
		public DateTimeOffset? DateStart { get; set; }
		public DateTimeOffset? DateNext { get; set; }
		public DateTimeOffset? DateEnd { get; set; }
		public bool MissingRun { get; set; }
		/// <summary>
		/// This is a byte, so it ranges from 0 to 255, and nothing here caps it further.
		/// </summary>
		public byte Progress { get; set; }
		public string Message { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public TaskState State { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public TaskActions Actions { get; set; }

		public string Result { get; set; }
		public string Error { get; set; }

		public DateTimeOffset? OwnerDateStart { get; set; }
		public DateTimeOffset? OwnerDateNext { get; set; }
		public DateTimeOffset? OwnerDateEnd { get; set; }
	}
}
