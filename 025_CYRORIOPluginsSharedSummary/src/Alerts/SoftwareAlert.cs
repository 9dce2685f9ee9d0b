/*
 * Detects software installs and removals by comparing the current inventory with the one saved on
 * the previous call. ProcessingAndGetResult loads the stored list, filters both lists through
 * SettingsAlerts.Filter and records the differences. It then writes the previous list to the old
 * file and stores the filtered current list as the new baseline. An alert is returned only when a
 * baseline already existed and a difference was found, so the first call only seeds the file.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CommonDefines;

using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Base;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Stat.Models.Entities.Alerts;

namespace CYRORIO.Plugins.Shared.Summary.Alerts
{
	public class SoftwareAlert : Common
	{
		public string FileName { get; } = "SoftwareAlertList.json";
		public string FileNameOld { get; } = "OldSoftwareAlertList.json";
		public List<SoftwareInfo> OldList { get; set; } = new List<SoftwareInfo>();

		public SoftwareAlert(Common parent) : base(parent)
		{
		}

		/// <summary>
		/// Returns null when the input is null or empty, without reading or writing any file.
		/// </summary>
		public SummaryAlertInfo? ProcessingAndGetResult(SoftwareInfo[] currentSoftwareList)
		{
			SummaryAlertInfo? result = null;

			if (currentSoftwareList == null || currentSoftwareList.Length == 0)
			{
				return result;
			}

			// Load's result is not checked. If the file is missing, OldList keeps whatever this
			// instance held from an earlier call, or the empty initial list.
			Load();

			AlertSoftwareChanges alert = new AlertSoftwareChanges
			{
				Detail = new AlertSoftwareChanges.DetailData
				{
					SoftwareChangesInfos = new List<AlertSoftwareChanges.DetailData.SoftwareChangesInfo>()
				}
			};

			SoftwareInfo[] listCurrent = CommonDefines.SettingsAlerts.Filter(currentSoftwareList).ToArray();
			List<SoftwareInfo> listOld = CommonDefines.SettingsAlerts.Filter(OldList.ToArray());

			int countInstall = 0;
			int countRemove = 0;

			//==========Check new install======
			foreach (SoftwareInfo software in listCurrent)
			{
				bool isNew = true;

				foreach (SoftwareInfo prevSoftware in listOld)
				{
					// A match needs Name, Version, Vendor and IdentifyingNumber all equal, so an
					// upgraded package shows up as one Installed and one Deleted entry.
					if (software.Name == prevSoftware.Name
						& software.Version == prevSoftware.Version
						& software.Vendor == prevSoftware.Vendor
						& software.IdentifyingNumber == prevSoftware.IdentifyingNumber)
					{
						isNew = false;
						break;
					}
				}

				// Installs are added only while fewer than 10 entries exist, so at most 10 appear,
				// and countInstall counts only those actually added.
				if (isNew & alert.Detail.SoftwareChangesInfos.Count < 10)
				{
					countInstall += 1;

					alert.Detail.SoftwareChangesInfos.Add(new AlertSoftwareChanges.DetailData.SoftwareChangesInfo
					{
						Action = "Installed",
						Name = software.Name,
						Version = software.Version,
						Vendor = software.Vendor
					});
				}
			}

			//=========Check deleted software========
			foreach (SoftwareInfo prevSoftware in listOld)
			{
				if (listCurrent.Length == 0) { break; }
				if (currentSoftwareList.Length == 0) { break; }

				bool isNew = true;

				foreach (SoftwareInfo software in listCurrent)
				{
					if (software.Name == prevSoftware.Name
						& software.Version == prevSoftware.Version
						& software.Vendor == prevSoftware.Vendor
						& software.IdentifyingNumber == prevSoftware.IdentifyingNumber)
					{
						isNew = false;
						break;
					}
				}

				// Deletions go into the same list and stop once it holds 20 entries in total.
				if (isNew & alert.Detail.SoftwareChangesInfos.Count < 20)
				{
					countRemove += 1;

					alert.Detail.SoftwareChangesInfos.Add(new AlertSoftwareChanges.DetailData.SoftwareChangesInfo
					{
						Action = "Deleted",
						Name = prevSoftware.Name,
						Version = prevSoftware.Version,
						Vendor = prevSoftware.Vendor
					});
				}
			}

			string description = "Software installed or removed";

			if (countInstall + countRemove > 20)
			{
				if (countInstall > 0 & countRemove > 0)
				{
					description = $"Installed {countInstall}, Removed {countRemove} (displayed 20 of {countInstall + countRemove})";
				}
				else if (countInstall > 0)
				{
					description = $"Installed {countInstall} (displayed 20 of {countInstall})";
				}
				else
				{
					description = $"Removed {countRemove} (displayed 20 of {countRemove})";
				}
			}

			bool isNewAlert = true;

			// An empty filtered previous list means there is no baseline, so no alert is raised on
			// this call.
			if (listOld.Count > 0)
			{
				OldList = listOld;

				// The previous baseline goes to the old file before the new one is written.
				SaveOldAsOld();

				isNewAlert = false;
			}

			// OldList now refers to this same list object, which SaveOldAsOld has already written.
			// Clearing and refilling it with the filtered current list makes it the next baseline.
			listOld.Clear();

			foreach (SoftwareInfo software in listCurrent)
			{
				listOld.Add(software);
			}

			OldList = listOld;

			Save();

			// Each reported change gets a new Guid and the current UTC time, and is marked as a
			// new alert.
			if (!isNewAlert & alert.Detail.SoftwareChangesInfos.Count > 0)
			{
				alert.BeginUtcTime = DateTime.UtcNow;
				alert.Type = AlertType.SoftwareChanges.ToString();
				alert.AlertId = Guid.NewGuid().ToString();
				alert.State = AlertState.Warning;
				alert.Title = "Software changes";
				alert.Message = description;

				alert.UpdateData();

				result = new SummaryAlertInfo();

				result.IsNewAlert = true;
				result.CopyFrom(alert);
			}

			return result;
		}

		public bool Load()
		{
			try
			{
				string path = Path.Combine(CommonPaths.AlertsDir, FileName);
				if (File.Exists(path))
				{
					// A null deserialization result becomes an empty list. Errors are logged and
					// make Load return false.
					OldList = Deserialize<List<SoftwareInfo>>(File.ReadAllText(path)) ?? new List<SoftwareInfo>();

					return true;
				}
			}
			catch (Exception e)
			{
				Error(e);
			}

			return false;
		}

		public void Save()
		{
			try
			{
				if (OldList != null)
				{
					File.WriteAllText(Path.Combine(CommonPaths.AlertsDir, FileName), Serialize(OldList));
				}
			}
			catch (Exception e)
			{
				Error(e);
			}
		}

		public void SaveOldAsOld()
		{
			try
			{
				if (OldList != null)
				{
					File.WriteAllText(Path.Combine(CommonPaths.AlertsDir, FileNameOld), Serialize(OldList));
				}
			}
			catch (Exception e)
			{
				Error(e);
			}
		}
	}
}
