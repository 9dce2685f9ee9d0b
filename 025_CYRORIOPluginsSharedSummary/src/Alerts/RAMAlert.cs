/*
 * Raises a memory-usage alert with hysteresis and builds its report from a snapshot of per-process
 * memory. ProcessesListWithTotal holds the current snapshot. Each time a value goes above
 * Threshold, IsAlert copies that snapshot into LastAlertProcessesListWithTotal. Build later turns
 * the copy into the alert detail, merging entries by name and listing the largest ones
 * individually. The snapshot survives restarts through the load and save handlers, which share one
 * JSON file in the alerts directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using AlertCommon;

using CommonDefines;

using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Base;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Extensions.MemoryExp;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Stat.Models.Entities.Alerts;

namespace CYRORIO.Plugins.Shared.Summary.Alerts
{
	public class RAMAlert : Alert<double>
	{
		public List<ProcessRuntimeInfo> ProcessesListWithTotal { get; set; } = new List<ProcessRuntimeInfo>();
		public List<ProcessRuntimeInfo> LastAlertProcessesListWithTotal { get; set; } = new List<ProcessRuntimeInfo>();

		/// <summary>
		/// Value of the last sample that exceeded Threshold. Latched samples below Threshold do not
		/// overwrite it, so Build reports that value. _LastAlertState marks that the alert is
		/// currently latched.
		/// </summary>
		private double _LastAlertValue = 0;
		private bool _LastAlertState = false;

		public RAMAlert(Common common) : 
			base(
				SettingsAlerts.Settings.HighMemoryUsage.AlertPercent,
				SettingsAlerts.Settings.HighMemoryUsage.Duration,
				common)
		{
			Descriptor.Name = "RAM";

			// Reads the saved list back and then deletes the file, so a given file is loaded at
			// most once. A missing file leaves the current list unchanged, and any failure is
			// logged rather than thrown.
			LoadEvent += () =>
			{
				try
				{
					string path = Path.Combine(CommonPaths.AlertsDir, "RAMAlertProcessesList.json");
					if (File.Exists(path))
					{
						ProcessesListWithTotal = Deserialize<List<ProcessRuntimeInfo>>(File.ReadAllText(path));
						Information("RAMAlertProcessesList.json loaded Ok");
						File.Delete(path);
					}
				}
				catch (Exception ex)
				{
					Error(ex);
				}
			};

			SaveEvent += () =>
			{
				try
				{
					// A null list is skipped, which leaves any existing file untouched.
					if (ProcessesListWithTotal != null)
					{
						File.WriteAllText(Path.Combine(CommonPaths.AlertsDir, "RAMAlertProcessesList.json"), Serialize(ProcessesListWithTotal));
						Information("RAMAlertProcessesList.json saved Ok");
					}
				}
				catch (Exception ex)
				{
					Error(ex);
				}
			};
		}

		/// <summary>
		/// Hysteresis: once a value exceeds Threshold, the alert stays on until a value falls to
		/// AlertPercentMin or below. With Threshold 90 and AlertPercentMin 80, the sequence 92, 85,
		/// 78, 85 yields true, true, false, false.
		/// </summary>
		public override bool IsAlert(double value)
		{
			if (value > Threshold)
			{
				_LastAlertValue = value;
				_LastAlertState = true;

				// Only the list is copied; the elements are shared with ProcessesListWithTotal,
				// and Build sums memory on copies of them, not on the shared objects.
				LastAlertProcessesListWithTotal.Clear();

				foreach (ProcessRuntimeInfo processInfo in ProcessesListWithTotal)
				{
					LastAlertProcessesListWithTotal.Add(processInfo);
				}

				return true;
			}
			else
			{
				if (_LastAlertState)
				{
					if (value > SettingsAlerts.Settings.HighMemoryUsage.AlertPercentMin)
					{
						return true;
					}
					else
					{
						_LastAlertState = false;

						return false;
					}
				}
				else
				{
					return false;
				}
			}
		}

		public override void Build(SummaryAlertInfo result)
		{
			AlertHighMemoryUsage alert = new AlertHighMemoryUsage
			{
				AlertId = Descriptor.AlertId,
				Type = AlertType.HighMemoryUsage.ToString(),
				State = AlertState.Problem,
				Title = $"Memory Usage > {SettingsAlerts.Settings.HighMemoryUsage.AlertPercent}% for  {SettingsAlerts.Settings.HighMemoryUsage.Duration.TotalMinutes}  minutes",
				Message = $"Memory Usage > {SettingsAlerts.Settings.HighMemoryUsage.AlertPercent}% for  {SettingsAlerts.Settings.HighMemoryUsage.Duration.TotalMinutes}  minutes",
				BeginUtcTime = Descriptor.BeginUtcTime,
				EndUtcTime = Descriptor.EndUtcTime,
				Detail = new AlertHighMemoryUsage.DetailData()
			};

			alert.Detail.MemoryThreshold = new AlertHighMemoryUsage.DetailData.ThresholdData
			{
				MaxMemoryUsagePercent = (int)Threshold,
				MinDuration = MinDuration
			};

			alert.Detail.MemoryUsagePercent = (int)_LastAlertValue;

			// ToPercent below converts PhysicalMemoryUsage values through this explorer, which is
			// refreshed once before any conversion.
			var me = new MemoryExplorer(new LoggerWrapper(ExternalContext.GetLogger()));
			me.Refresh();

			List<AlertHighMemoryUsage.DetailData.ProcessData> processes = new List<AlertHighMemoryUsage.DetailData.ProcessData>();
			List<ProcessRuntimeInfo> listProcesses = new List<ProcessRuntimeInfo>();

			if (LastAlertProcessesListWithTotal != null)
			{
				foreach (ProcessRuntimeInfo process in LastAlertProcessesListWithTotal)
				{
					// Entries with a ProcessId of zero or less are left out of the report.
					if (process.ProcessId > 0)
					{
						listProcesses.Add(process);
					}
				}

				listProcesses = listProcesses.OrderByDescending(x => x.PhysicalMemoryUsage).ToList();

				List<ProcessRuntimeInfo> listUniqueProcesses = new List<ProcessRuntimeInfo>();

				foreach (ProcessRuntimeInfo process in listProcesses)
				{
					// Processes sharing a name are merged into one entry with summed memory. The
					// exception is svchost, whose instances each keep their own entry. Because the
					// list is sorted descending, the largest instance of a name becomes the entry
					// the others add into.
					if (listUniqueProcesses.Exists(x => x.Name == process.Name) & process.Name != "svchost")
					{
						ProcessRuntimeInfo previousProcess = listUniqueProcesses.Find(x => x.Name == process.Name);

						previousProcess.PhysicalMemoryUsage += process.PhysicalMemoryUsage;
					}
					else
					{
						// The JSON round trip is what produces the separate object that the +=
						// above adds into.
						listUniqueProcesses.Add(Deserialize<ProcessRuntimeInfo>(Serialize(process)));
					}
				}

				listUniqueProcesses = listUniqueProcesses.OrderByDescending(x => x.PhysicalMemoryUsage).ToList();

				int i = 0;
				int countOther = 0;
				double otherProcessesUsage = 0;

				// The first ProcessesMaxCountForReport entries are listed by name, and the rest
				// fold into one Other figure. With a limit of 5 and 8 entries, 5 are listed and
				// Count is 3. Their percentages are added as doubles and truncated to int only
				// once, at the end.
				foreach (var process in listUniqueProcesses.OrderByDescending(x => x.PhysicalMemoryUsage).ToList())
				{
					if (i < global::CommonDefines.SettingsReports.ProcessesMaxCountForReport)
					{
						processes.Add(new AlertHighMemoryUsage.DetailData.ProcessData
						{
							MemoryUsagePercent = (int)me.ToPercent(process.PhysicalMemoryUsage),
							ProcessName = process.Name
						});
					}
					else
					{
						otherProcessesUsage += me.ToPercent(process.PhysicalMemoryUsage);
						countOther += 1;
					}

					i += 1;
				}

				alert.Detail.MemoryOtherProcesses = new AlertHighMemoryUsage.DetailData.OtherProcessesData
				{
					Count = countOther,
					UsagePercent = (int)otherProcessesUsage
				};

				alert.Detail.MemoryProcesses = processes.ToArray();
			}
			else
			{
				// With a null list the alert is still produced, only without process detail.
				Information("RAM Alert WARNIG: Processes list empty");
			}

			alert.UpdateData();
			result.CopyFrom(alert);
		}
	}
}
