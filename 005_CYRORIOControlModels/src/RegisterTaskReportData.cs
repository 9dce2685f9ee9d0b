/*
 * Progress report for a task: report time, message, progress byte (0 to 255), result and error.
 * State and Actions serialize as enum names.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CYRORIO.Control.Models.Enums;

namespace CYRORIO.Control.Models
{
	public class RegisterTaskReportData
	{
		public DateTimeOffset DateReport { get; set; }

		public string Message { get; set; }
		public byte Progress { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public TaskState State { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public TaskActions Actions { get; set; }

		public string Result { get; set; }
		public string Error { get; set; }
	}
}
