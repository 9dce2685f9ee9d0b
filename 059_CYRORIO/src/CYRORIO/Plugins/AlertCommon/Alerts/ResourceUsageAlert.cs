/*
 * Decides, for each sampled usage value, whether a resource-usage alert is active, and turns the
 * last active state into a summary with a JSON detail payload. IsAlert checks the overall value,
 * and the summed usage of configured processes, against an upper and a lower threshold. When the
 * upper one is crossed, it takes a snapshot of the process list. Build later reads that snapshot,
 * merges entries by name, ranks them and serializes the result through a writer that renames
 * properties by their dotted path. The process list outlives a restart through the base class load
 * and save events, which read, delete and rewrite a file in the alerts directory, while subclasses
 * supply the file name, the usage accessors and the rename map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.NotificationSettings.Alerts;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Models.Entities;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Stat.Models.Entities.Alerts;
using CYRORIO.Utils;
using CYRORIO.Utils.Extensions;
using CommonDefines.Resources;
using CommonDefines;

namespace CYRORIO.Plugins.AlertCommon.Alerts;
public class ResourceUsageAlertConfig
{
	public AlertType AlertType;
	public string ResourceTitle;
	public double WarningPercent;
	/// <summary>
	/// Lower threshold: while an alert is held, a value above it keeps the alert on and restarts
	/// the hold countdown.
	/// </summary>
	public double AlertPercentMin;
	public double AlertPercent;
	public List<HighResourceUsageForProcessNotification> SelectedProcesses;
	/// <summary>
	/// False for both a null and an empty list, because a null count never compares as greater than
	/// zero.
	/// </summary>
	public bool AreSelectedProcessesSet => SelectedProcesses?.Count > 0;
	public TimeSpan Duration;
	/// <summary>
	/// Number of checks the alert stays on after usage drops below both thresholds; with the
	/// default of 1 it ends on the first such check.
	/// </summary>
	public int KeepAlertStateStepsCount = 1;
}
public abstract class ResourceUsageAlert : global::AlertCommon.Alert<double>
{
	private readonly ResourceUsageAlertConfig _alertConfig;
	protected double _lastAlertValue;
	/// <summary>
	/// Remaining hold steps: reset to KeepAlertStateStepsCount on a high or above-minimum value and
	/// counted down otherwise.
	/// </summary>
	private int _lastAlertCounts;
	private List<ProcessRuntimeInfoEx> _ProcessesListWithTotal = new();
	public List<ProcessRuntimeInfoEx> ProcessesListWithTotal
	{
		get => _ProcessesListWithTotal;
		set => _ProcessesListWithTotal = value;
	}
	/// <summary>
	/// Snapshot of ProcessesListWithTotal taken when the upper threshold was last crossed; Build
	/// reports from this and not from the live list.
	/// </summary>
	public List<ProcessRuntimeInfoEx> LastAlertProcessesListWithTotal { get; set; } = new();
	protected abstract string ProcessesListFileName { get; }
	private string _processesListFileFullName;
	public ResourceUsageAlert(ResourceUsageAlertConfig alertConfig, Common common) : base(alertConfig.AlertPercent, alertConfig.Duration, common)
	{
		_alertConfig = alertConfig;
		LoadEvent += OnLoadEvent;
		SaveEvent += OnSaveEvent;
	}
	private string GetProcessesListFileFullName()
	{
		// Built once and cached, so ProcessesListFileName is read only on first use.
		if (string.IsNullOrEmpty(_processesListFileFullName))
		{
			_processesListFileFullName = Path.Combine(CommonPaths.AlertsDir, ProcessesListFileName);
		}
		return _processesListFileFullName;
	}
	public override bool IsAlert(double value)
	{
		var isHigh = IsHighUsage(value, _alertConfig.AlertPercent);
		var isMin = IsHighUsage(value, _alertConfig.AlertPercentMin);
		// When the overall value is not high, each selected process is checked against its own
		// thresholds using the usage summed over all entries its name matches. The loop stops at
		// the first process above its upper threshold, while the minimum flag can be set by any
		// process checked before that.
		if (!isHigh && _alertConfig.AreSelectedProcessesSet)
		{
			foreach (var item in _alertConfig.SelectedProcesses)
			{
				var totalUsage =
					ProcessesListWithTotal
						.Where(p => item.ProcessNameMatches(p.Name))
						.Sum(GetProcessUsage);

				isHigh = isHigh || IsHighUsage(totalUsage, item.AlertPercent);
				isMin = isMin || IsHighUsage(totalUsage, item.AlertPercentMin);
				if (isHigh)
				{
					//альтернативный порог превышен
					break;
				}
			}
		}

		if (isHigh)
		{
			// This stores the overall value even when a selected process caused the alert.
			_lastAlertValue = value;
			_lastAlertCounts = _alertConfig.KeepAlertStateStepsCount;

			LastAlertProcessesListWithTotal.Clear();
			foreach (var processRuntimeInfoEx in ProcessesListWithTotal)
			{
				LastAlertProcessesListWithTotal.Add(processRuntimeInfoEx);
			}

			return true;
		}

		// Without an active hold, crossing only the lower threshold does not start an alert.
		if (_lastAlertCounts <= 0)
		{
			return false;
		}

		// Example with AlertPercent 90, AlertPercentMin 70 and 3 hold steps: 95 starts the alert
		// and 80 keeps it, restoring 3 steps. Three readings of 50 then give true, true, false as
		// the count drops to 2, 1, 0.
		if (isMin)
		{
			_lastAlertCounts = _alertConfig.KeepAlertStateStepsCount;
			return true;
		}

		// Уменьшаем счетчик
		_lastAlertCounts--;

		if (_lastAlertCounts > 0)
		{
			return true;
		}

		_lastAlertCounts = 0;
		return false;
	}
	public override void Build(SummaryAlertInfo result)
	{
		if (result == null)
		{
			return;
		}
		result.IsLiveAlert = true;
		result.AlertId = Descriptor.AlertId;
		result.Type = _alertConfig.AlertType.ToString();
		result.State = AlertState.Problem;
		result.BeginUtcTime = Descriptor.BeginUtcTime;
		result.EndUtcTime = Descriptor.EndUtcTime;

		var detailData = new ResourceUsageAlertDetailData();
		detailData.Threshold = new ResourceUsageAlertDetailData.ThresholdData
		{
			MaxUsagePercent = (int)Threshold, MinDuration = MinDuration
		};
		detailData.UsagePercent = (int)_lastAlertValue;

		// The first title form is used when the stored overall value exceeded Threshold; otherwise
		// the alert came from a selected process or from the hold, and the second form is used.
		string title = IsHighUsage(_lastAlertValue, Threshold)
			? $"{_alertConfig.ResourceTitle}{Title.P_203}{_alertConfig.AlertPercent}{Title.P_204}"
			: $"{Title.P_205}{_alertConfig.ResourceTitle}{Title.P_206}";
		title += $"{Title.P_207}{_alertConfig.Duration.TotalMinutes}{Title.P_208}";
		result.Title = title;
		result.Message = title;

		if (LastAlertProcessesListWithTotal == null)
		{
			Information($"{_alertConfig.ResourceTitle}{Message.P_103}", false);
		}
		else
		{
			// Агрегируем список процессов по имени
			var processesRuntimeInfos = new List<ProcessRuntimeInfoEx>();
			foreach (var process in LastAlertProcessesListWithTotal)
			{
				// Entries without a positive process id, or with a blank name, are left out of the
				// report.
				if (process.ProcessId <= 0
					|| string.IsNullOrWhiteSpace(process.Name))
				{
					continue;
				}

				ProcessRuntimeInfoEx current = null;
				// On Windows, entries named as the total are not merged, so each is added on its
				// own; elsewhere entries with the same name are merged, ignoring case.
				if (IsNotTotal(process.Name))
				{
					current = processesRuntimeInfos
						.FirstOrDefault(p => p.Name.Equals(process.Name, StringComparison.CurrentCultureIgnoreCase));
				}

				if (current == null)
				{
					// The first entry for a name is added as a Serialize/Deserialize round trip of
					// the snapshot entry, and later entries with that name add their usage into it
					// through SetProcessPercent.
					processesRuntimeInfos.Add(Deserialize<ProcessRuntimeInfoEx>(Serialize(process)));
				}
				else
				{
					SetProcessPercent(current, GetProcessUsage(current) + GetProcessUsage(process));
				}
			}

			processesRuntimeInfos = processesRuntimeInfos
				.OrderByDescending(GetProcessUsage)
				.ToList();

			int i = 0;
			int otherCount = 0;
			double otherUsage = 0;

			var list = new List<ResourceUsageAlertDetailData.ProcessData>();
			var specialProcesses = new List<ResourceUsageAlertDetailData.ProcessData>();
			foreach (var process in processesRuntimeInfos)
			{
				// Selected processes with a positive AlertPercent are reported with their own
				// limit, whatever their rank.
				if (_alertConfig.AreSelectedProcessesSet)
				{
					// Получаем настройку процесса, выбранного пользователем
					var item = _alertConfig.SelectedProcesses
						.FirstOrDefault(p => p.ProcessNameMatches(process.Name));
					if (item != null && item.AlertPercent > 0)
					{
						specialProcesses.Add(new ResourceUsageAlertDetailData.ProcessData
						{
							UsagePercent = (int)GetProcessUsage(process),
							MaxUsagePercent = (int)item.AlertPercent,
							ProcessName = process.Name
						});
					}
				}

				// Entries up to the report limit are listed, highest usage first; the rest are
				// only counted and their usage summed. With a limit of 5 and 8 entries, 5 are
				// listed and 3 go into OtherProcesses.
				if (i < SettingsReports.ProcessesMaxCountForReport)
				{
					list.Add(new ResourceUsageAlertDetailData.ProcessData
					{
						UsagePercent = (int)GetProcessUsage(process),
						ProcessName = process.Name
					});
				}
				else
				{
					otherUsage += GetProcessUsage(process);
					otherCount++;
				}
				i++;
			}

			detailData.Processes = list.ToArray();
			detailData.SelectedProcesses = specialProcesses.ToArray();
			// The usage of the remaining processes is summed as a double and truncated to int only
			// here.
			detailData.OtherProcesses = new ResourceUsageAlertDetailData.OtherProcessesData
			{
				Count = otherCount, UsagePercent = (int)otherUsage
			};
		}

		// Генерируем данные для уведомления
		var sb = new StringBuilder();
		var writer = new CyrorioJsonTextWriter(new StringWriter(sb), GetDetailsSerializationMap());

		var serializer = new JsonSerializer();
		serializer.Serialize(writer, detailData);

		result.Data = sb.ToString();
	}

	protected abstract double GetProcessUsage(ProcessRuntimeInfoEx process);
	protected abstract void SetProcessPercent(ProcessRuntimeInfoEx process, double value);
	protected abstract Dictionary<string, string> GetDetailsSerializationMap();
	private bool IsNotTotal(string processName)
	{
		return (!OperatingSystem.IsWindows() || !processName.Equals(ResourceNames.TOTAL, StringComparison.CurrentCultureIgnoreCase));
	}
	private bool IsHighUsage(double usage, double maxUsage)
	{
		// A non-positive threshold turns the check off, and a value equal to the threshold does
		// not count as high.
		return maxUsage > 0 && usage > maxUsage;
	}
	private void OnLoadEvent()
	{
		try
		{
			if (File.Exists(GetProcessesListFileFullName()))
			{
				// The file is deleted after it is read, so a saved list is restored at most once.
				ProcessesListWithTotal = Deserialize<List<ProcessRuntimeInfoEx>>(File.ReadAllText(GetProcessesListFileFullName()));
				File.Delete(GetProcessesListFileFullName());
			}
		}
		catch (Exception ex)
		{
			Error(ex);
		}
	}
	private void OnSaveEvent()
	{
		try
		{
			if (ProcessesListWithTotal != null)
			{
				if (File.Exists(GetProcessesListFileFullName()))
				{
					File.Delete(GetProcessesListFileFullName());
				}
				File.WriteAllText(GetProcessesListFileFullName(), Serialize(ProcessesListWithTotal));
			}
		}
		catch (Exception ex)
		{
			Error(ex);
		}
	}
	private class CyrorioJsonTextWriter : JsonTextWriter
	{
		private readonly Dictionary<string, string> _map;
		private int _arrayLevel;
		private readonly Stack<string> _stack = new Stack<string>();
		private readonly NamingStrategy namingStrategy;
		public CyrorioJsonTextWriter(TextWriter writer, Dictionary<string, string> map)
			: base(writer)
		{
			_map = map;
			namingStrategy = new CamelCaseNamingStrategy();
		}
		public override void WritePropertyName(string name, bool escape)
		{
			// Top counts the open JSON containers, and subtracting the open arrays gives the
			// object depth. The stack is trimmed to that depth minus one, so it holds only the
			// names of enclosing properties. For a process name inside the Processes array, Top is
			// 3 and one array is open, so the path becomes processes.processname.
			var d = Top - _arrayLevel;
			while (_stack.Count > d - 1)
			{
				_stack.Pop();
			}
			_stack.Push(name.ToLower());

			var newName = string.Join(".", _stack.Reverse());
			// Map keys must therefore be lowercase dotted paths; the mapped name, or the original
			// one, is then converted to camel case.
			if (_map.TryGetValue(newName, out string v))
			{
				name = v;
			}

			if (namingStrategy != null)
			{
				name= namingStrategy.GetPropertyName(name, false);
			}

			base.WritePropertyName(name);
		}
		public override void WriteStartArray()
		{
			base.WriteStartArray();
			_arrayLevel++;
		}
		public override void WriteEndArray()
		{
			base.WriteEndArray();
			_arrayLevel--;
		}
	}
}
