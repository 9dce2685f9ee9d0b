/*
 * Shared task definition inherited by GroupTask and GroupTaskDescriptor. GetSchedule turns
 * ScheduleType plus the raw ScheduleData JSON object into a typed schedule through ScheduleHelper.
 * Equals compares the JSON serialization of both objects after the null and reference checks.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using CYRORIO.Control.Models.Enums;
using CYRORIO.Control.Models.Helpers;
using CYRORIO.Utils.Schedule;

namespace CYRORIO.Control.Models
{
	public class GroupTaskCropped
	{
		public DateTime DateCreatedUtc { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public GroupTaskType Type { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }

		public bool EnableOffline { get; set; }

		public bool ConfidentialOutputData { get; set; }

		/// <summary>
		/// RunType and OsType have no string converter, so they serialize as numbers, while Type,
		/// EventType and ScheduleType serialize as names.
		/// </summary>
		public RunType RunType { get; set; }

		public OsType OsType { get; set; }

		public bool Disabled { get; set; }
		public bool Completed { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public EventType EventType { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public ScheduleType ScheduleType { get; set; }

		public JObject ScheduleData { get; set; }

		/*
		 *       Run Script Specific
		 */
		public Guid? ScriptGuid { get; set; }

		/*
		 *       Install Software Specific
		 */
		public Guid? SoftwareSourceGuid { get; set; }

		/*
		 *       Policy Specific
		 */
		public string PolicyId { get; set; }

		/*
		 *       Plugin Command Specific
		 */
		public string PluginCommandId { get; set; }
		public bool PluginActiveCommand { get; set; }
		public bool PluginPsCommand { get; set; }

		/*
		 *       RunScript
		 */
		public string Parameters { get; set; }

		/*
		 *     Computers
		 */
		public bool AllComputers { get; set; }

		public Guid GroupTaskGuid { get; set; }
		public Guid? ProfileGuid { get; set; }
		public Guid? SubadminGuid { get; set; }

		/// <summary>
		/// This overload takes GroupTaskCropped and does not override object.Equals, so
		/// object.Equals and GetHashCode still use reference identity. The JSON text follows the
		/// runtime type, so a GroupTask and a descriptor with matching base fields serialize
		/// differently.
		/// </summary>
		public virtual bool Equals(GroupTaskCropped obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// Manual check types are not implemented.
			return JsonConvert.SerializeObject(this) == JsonConvert.SerializeObject(obj);
		}

		/// <summary>
		/// ScheduleData is a JObject, so this call picks the JToken overload. It returns null for
		/// None or missing data and can throw on data that does not fit the target type.
		/// </summary>
		public ScheduleBase GetSchedule()
		{
			return ScheduleHelper.GetSchedule(ScheduleType, ScheduleData);
		}
	}
}
