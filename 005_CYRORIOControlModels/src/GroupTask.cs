/*
 * Full group task record that extends GroupTaskCropped with per-company and per-computer entries,
 * per-state counters and two read-only schedule views. Both views rebuild the schedule through the
 * inherited GetSchedule on every read and turn any exception into null. Equality first runs the
 * base check, then compares Newtonsoft JSON text. Every public property must therefore match,
 * including these computed getters.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CYRORIO.Control.Models.Enums;
using CYRORIO.Control.Models.Helpers;
using CYRORIO.Utils.Schedule;

namespace CYRORIO.Control.Models
{
	public class GroupTask<TCompany, TComputer> : GroupTaskCropped
		where TCompany : GroupTaskCompany
		where TComputer : GroupTaskComputer
	{
		public SourceMode SourceMode { get; set; }
		public DateTime DateCreated { get; set; }

		public TCompany[] Companies { get; set; }
		public TComputer[] Computers { get; set; }
		public TComputer[] Expected { get; set; }

		public int StateNoneCount { get; set; }
		public int[] ComputerTags { get; set; }
		public int StateStartingCount { get; set; }
		public int StateProcessingCount { get; set; }
		public int StateFailureCount { get; set; }
		public int StateSuccessCount { get; set; }
		public int StateAbortedCount { get; set; }
		public int StateTimeoutCount { get; set; }
		public int StateNotStartedCount { get; set; }

		/// <summary>
		/// Null when there is no ScheduleType or ScheduleData, or when parsing or validating
		/// throws; otherwise returns the schedule's own IsValid(false) result.
		/// </summary>
		public bool? ScheduleIsValid
		{
			get
			{
				try
				{
					var schedule = GetSchedule();
					if (schedule != null)
						return schedule.IsValid(false);
				}
				catch
				{
					// ignored
				}

				return null;
			}
		}

		public string ScheduleDescription
		{
			get
			{
				try
				{
					var schedule = GetSchedule();
					if (schedule != null)
					{
						var description = schedule.GetDescription();

						// Removes the misfire clauses wherever they appear, so text ending ",
						// ignore misfires" loses that part; a null or blank description is
						// returned unchanged.
						if (!string.IsNullOrWhiteSpace(description))
							description = description
								.Replace(", fire misfires", "")
								.Replace(", ignore misfires", "");

						return description;
					}
				}
				catch
				{
					// ignored
				}

				return null;
			}
		}

		/*
		 *  Public Methods
		 */

		public override bool Equals(GroupTaskCropped obj)
		{
			// Check Base Type
			if (!base.Equals(obj))
				return false;

			// Manual check types are not implemented.
			return JsonConvert.SerializeObject(this) == JsonConvert.SerializeObject(obj);
		}
	}
}
