using System;
using CYRORIO.Control.Models.Enums;

namespace CYRORIO.Control.Models
{
	/// <summary>
	/// Count of computers per owner for one task type and its type-specific id.
	/// </summary>
	public class GroupTaskCount
	{
		public Guid OwnerGuid { get; set; }

		/// <summary>
		/// Only the id field matching this type is expected to be set.
		/// </summary>
		public GroupTaskType Type { get; set; }

		/*
		 *       Plugin Command Specific
		 */
		public string PluginCommandId { get; set; }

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
		 *      Count Computer with Specific Type
		 */
		public int Count { get; set; }
	}
}
