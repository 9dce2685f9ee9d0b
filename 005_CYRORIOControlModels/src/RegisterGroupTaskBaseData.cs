/*
 * Request shape for creating a group task. It mirrors GroupTaskCropped's definition fields and
 * adds target companies, computers and computer tags. The two type parameters let
 * RegisterGroupTaskData use plain entries and RegisterGroupTaskExtendedData use entries that also
 * carry names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using CYRORIO.Control.Models.Enums;

namespace CYRORIO.Control.Models
{
	public abstract class RegisterGroupTaskBaseData<TCompanyData, TComputerData>
		where TCompanyData : RegisterGroupTaskCompanyData
		where TComputerData : RegisterGroupTaskComputerData
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public GroupTaskType Type { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }

		public bool EnableOffline { get; set; }

		public bool ConfidentialOutputData { get; set; }

		/// <summary>
		/// Unlike in GroupTaskCropped, RunType and OsType serialize as names here; a combined
		/// OsType is written as a comma-separated list such as "Windows, Linux".
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public RunType RunType { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public OsType OsType { get; set; }

		public bool Disabled { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public EventType EventType { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public ScheduleType ScheduleType { get; set; }

		public JObject ScheduleData { get; set; }

		/*
		 *       Run Script Specific
		 */
		public System.Guid? ScriptGuid { get; set; }

		/*
		 *       Install Software Specific
		 */
		public System.Guid? SoftwareSourceGuid { get; set; }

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

		/// <summary>
		/// Companies, Computers and ComputerTags default to null, not to empty arrays.
		/// </summary>
		public TCompanyData[] Companies { get; set; }

		public TComputerData[] Computers { get; set; }

		public int[] ComputerTags { get; set; }
	}
}
