/*
 * One progress report for a computer's task: time, message, progress byte (0 to 255), state and
 * actions, with State and Actions serialized as names.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CYRORIO.Control.Models.Enums;

namespace CYRORIO.Control.Models
{
	public class TaskReport
	{
		public string Hid { get; set; }

		public DateTimeOffset DateReport { get; set; }

		public Guid TaskReportGuid { get; set; }

		public string Message { get; set; }
		public byte Progress { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public TaskState State { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public TaskActions Actions { get; set; }
	}
}
