/*
 * Raises an alert when a disk health flag reports not healthy, and builds a report of the failing
 * disks. IsAlert simply inverts the flag. Build re-reads SMART and disk data through
 * HddDataReadHelper at build time. It keeps only disks whose IsOk is false, only their failing
 * attributes, and the logical drives that belong to each such disk.
 */
using System;
using System.Collections.Generic;

using AlertCommon;

using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Base;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Shared.Hdd;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Stat.Models.Entities.Alerts;
using HddInfo = CYRORIO.Stat.Models.Entities.HddInfo;

namespace CYRORIO.Plugins.Shared.Summary.Alerts
{
	public class SMARTAlert : Alert<bool>
	{
		public SMARTAlert(Common common) : base(false, SettingsAlerts.Settings.SmartNotHealthy.Duration, common)
		{
			Descriptor.Name = "SMART";
		}

		/// <summary>
		/// A false sample (not healthy) counts as an alert, and a true sample clears it.
		/// </summary>
		public override bool IsAlert(bool value)
		{
			return !value;
		}

		public override void Build(SummaryAlertInfo result)
		{
			AlertSmartNotHealthy alert = new AlertSmartNotHealthy
			{
				AlertId = Descriptor.AlertId,
				Type = AlertType.SmartNotHealthy.ToString(),
				State = AlertState.Problem,
				Title = "SMART not healthy",
				Message = "SMART not healthy",
				BeginUtcTime = Descriptor.BeginUtcTime,
				EndUtcTime = Descriptor.EndUtcTime,
				Detail = new AlertSmartNotHealthy.DetailData()
			};

			alert.Detail.DataThreshold = new AlertSmartNotHealthy.DetailData.ThresholdData
			{
				MinDuration = MinDuration
			};

			HddDataReadHelper hddDataReadHelper = new HddDataReadHelper(this);

			List<HddSmartInfo> list = hddDataReadHelper.GetHddSmartInfo();
			// Disk info is read separately so that volumes can be attached to each failing disk by
			// DeviceId.
			List<HddInfo> hddsInfos = hddDataReadHelper.GetHddInfo(true);

			List<SMARTData> smartDatas = new List<SMARTData>();

			foreach (HddSmartInfo item in list)
			{
				if (!item.IsOk)
				{
					SMARTData smartData = new SMARTData
					{
						DeviceId = item.Basic.DeviceId,
						Model = item.Basic.Model,
						PnpDeviceId = item.Basic.PnpDeviceId,
						Serial = item.Basic.Serial,
						Type = item.Basic.Type
					};

					List<SMARTAttribute> smartAttributes = new List<SMARTAttribute>();

					foreach (SmartAttribute attribute in item.SmartAttributes)
					{
						if (!attribute.IsOk)
						{
							smartAttributes.Add(new SMARTAttribute
							{
								Current = attribute.Current,
								Data = attribute.Data,
								IsOk = attribute.IsOk,
								Name = attribute.Name,
								Register = attribute.Register,
								Threshold = attribute.Threshold,
								Worst = attribute.Worst
							});
						}
					}

					smartData.SMARTAttribute = smartAttributes.ToArray();

					List<LogicalDrive> logicalDrives = new List<LogicalDrive>();

					// A failing disk with no DeviceId match in hddsInfos gets an empty
					// LogicalDrives array.
					foreach (HddInfo hddInfo in hddsInfos)
					{
						if (smartData.DeviceId == hddInfo.Basic.DeviceId)
						{
							foreach (var driveLetter in hddInfo.DriveLetters)
							{
								// Trimming ':' turns a letter such as "C:" into "C".
								logicalDrives.Add(new LogicalDrive
								{
									AvailableFreeSpace = driveLetter.AvailableFreeSpace,
									FileSystem = driveLetter.FileSystem,
									FreeSpace = driveLetter.FreeSpace,
									LetterName = driveLetter.LetterName.Trim(':'),
									TotalSpace = driveLetter.TotalSpace,
									VolumeLabel = driveLetter.VolumeLabel,
								});
							}
						}
					}

					smartData.LogicalDrives = logicalDrives.ToArray();

					smartDatas.Add(smartData);
				}
			}

			// If every disk passes, the alert is still built, with an empty SMARTData array.
			alert.Detail.SMARTData = smartDatas.ToArray();

			alert.UpdateData();
			result.CopyFrom(alert);
		}
	}
}
