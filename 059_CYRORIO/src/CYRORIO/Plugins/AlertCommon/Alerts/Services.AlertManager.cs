/*
 * Turns a snapshot of service states into a warning alert when watched services change. Each call
 * reloads the previous list from a file in the alerts directory and keeps only the services on the
 * watch list with the stop flag. ServiceStateInfoObserver then compares the previous and current
 * lists. Afterwards the previous list is copied to a second file, and the observer's current list
 * becomes the stored state that the next call compares against.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Base;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Alert.Models.NotificationSettings.Alerts;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Utils;
using CYRORIO.Utils.Extensions;
using CommonDefines.Resources;
using CommonDefines;

namespace CYRORIO.Plugins.AlertCommon.Alerts;

public class ServiceAlert(Common parent) : Common(parent)
{
	private readonly string _fileName = Other.SERVICES_LIST_CURRENT;
	private readonly string _fileNameOld = Other.SERVICES_LIST_OLD;
	public static readonly TimeSpan NotifyPeriod = new TimeSpan(0, 10, 0);
	public string FileName => _fileName;
	public string FileNameOld => _fileNameOld;
	private List<ServiceStateInfoExtended> _resultOld = new List<ServiceStateInfoExtended>();
	/// <summary>
	/// The first three early returns leave the stored files untouched; when the observer finds no
	/// changes, the stored state is still replaced and null is returned.
	/// </summary>
	public SummaryAlertInfo ProcessingAndGetResult(ServiceStateInfoExtended[] currentList, DateTime? osBootTime, bool onlyRefresh)
	{
		if (currentList == null
			|| currentList.Length == 0)
		{
			return null;
		}

		var config = SettingsAlerts.Settings?.ServiceState;
		if (config == null
			|| !config.Enabled)
		{
			ExternalLogger?.LogDebug("Notification of service state changes is not set. Skipping process");
			return null;
		}

		if (config.IncludeServices == null
			|| config.IncludeServices.Count == 0)
		{
			ExternalLogger?.LogDebug("The list of services is empty. Skipping process");
			return null;
		}

		config.IncludeServices.ForEach(o => ExternalLogger?.LogDebug($"ServiceWatchList.Item '{o.ServiceName}', stop: {o.Stop}"));

		//сформировать уведомление
		SummaryAlertInfo alert = null;
		// загружаем предыдущий результат
		Load();

		// получаем текущую обрабатываемую версию списка
		var list = currentList
			.Where((info) => config.IncludeServices.Any((item) => item.Stop
																  && (item.ServiceName.Equals(info.Name, StringComparison.InvariantCultureIgnoreCase)
																	  || item.ServiceDisplayName.Equals(info.FullName, StringComparison.InvariantCultureIgnoreCase))))
			.ToList();

		// A service is watched when a watch-list entry with Stop set matches its name or its
		// display name, ignoring case.
		var observer = new ServiceStateInfoObserver();
		var currentChanges = observer.Observe(_resultOld, list, osBootTime, onlyRefresh);
		var currentChangesCount = currentChanges.Count;

		ExternalLogger?.LogDebug($"{Other.SERVICE_FILTERED_COUNT}{currentChangesCount}");
		// The message carries the change count and uses different wording above 20 changes,
		// matching the cap on details below.
		if (currentChangesCount > 0)
		{
			// есть отфильтрованные изменения
			var data = new AlertServiceState
			{
				BeginUtcTime = DateTime.UtcNow,
				Type = AlertType.ServiceState.ToString(),
				AlertId = Guid.NewGuid().ToString(),
				State = AlertState.Warning,
				Title = global::CommonDefines.Resources.Alert.P_202,
				Message = $"{(global::CommonDefines.Resources.Alert.P_211)}{currentChangesCount}{(currentChangesCount > 20 ? $"{(global::CommonDefines.Resources.Alert.P_212)}{currentChangesCount}{(global::CommonDefines.Resources.Alert.P_213)}" : global::CommonDefines.Resources.Alert.P_214)}{(global::CommonDefines.Resources.Alert.P_215)}",
				Detail = new AlertServiceState.DetailData()
			};

			// формируем уведомление, используя первые 20 элементов
			foreach (var item in currentChanges.Take(20))
			{
				// Only the first 20 changes are copied into the details, each through CloneBase.
				data.Detail.ServiceChangesInfos.Add(item.CloneBase());
				ExternalLogger?.LogDebug($"{Other.CHANGES_SENT}{item.Name}");
			}

			data.UpdateData();

			alert = new SummaryAlertInfo { IsNewAlert = true };
			alert.CopyFrom(data);
		}

		if (_resultOld.Count > 0)
		{
			// This must run before the clear below, because it writes the previous list that
			// _resultOld still holds; an empty previous list leaves the older file as it was.
			SaveOldAsOld();
		}

		_resultOld.Clear();
		// The observer's current list, not the filtered input, becomes the stored state.
		_resultOld.AddRange(observer.CurrentList);

		//сохраняем результат сравнения
		Save();
		return alert;
	}
	public bool Load()
	{
		try
		{
			string fileName = Path.Combine(CommonPaths.AlertsDir, _fileName);

			// десериализируем список результатов
			if (File.Exists(fileName))
			{
				// A file that deserializes to null is treated as an empty list but still reports
				// success.
				_resultOld = Deserialize<List<ServiceStateInfoExtended>>(File.ReadAllText(fileName));
				if (_resultOld == null)
				{
					_resultOld = new List<ServiceStateInfoExtended>();
				}
				return true;
			}
		}

		catch (Exception ex)
		{
			Error(ex);
		}
		// A missing file or a failed read leaves an empty previous list and returns false.
		_resultOld = [];
		return false;
	}
	public void Save()
	{
		// Failures are logged through Error and not rethrown, so a failed write does not stop the
		// caller.
		try
		{
			// сериализируем текущий список результатов
			if (_resultOld != null)
			{
				string fileName = Path.Combine(CommonPaths.AlertsDir, _fileName);

				File.WriteAllText(fileName, Serialize(_resultOld));
			}
		}
		catch (Exception ex)
		{
			Error(ex);
		}
	}
	public void SaveOldAsOld()
	{
		try
		{
			// сериализируем предыдущий список результатов
			if (_resultOld != null)
			{
				string fileName = Path.Combine(CommonPaths.AlertsDir, _fileNameOld);

				File.WriteAllText(fileName, Serialize(_resultOld));
			}
		}
		catch (Exception ex)
		{
			Error(ex);
		}

	}
}
