/*
 * Raises the low-disk-space alert from used-space percentages and describes the affected drive.
 * IsAlert stores each reading in _DiskUsageSpacePercent and allows one reading of hysteresis after
 * a drop below the threshold. Build reports that stored value, takes the latest drive from
 * HDDCollector and fills in its sizes, label and letter. GetAdditionalInfo then adds the device
 * model and serial by matching SMART data to the drive letter.
 */
using System;
using AlertCommon;
using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Data;
using static CYRORIO.Plugins.CommonDefines.SettingsAlerts;
using CYRORIO.Plugins.Shared.Hdd;
using CYRORIO.Plugins.Shared.Summary.Collectors;
using CYRORIO.Root;
using CYRORIO.Stat.Models;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.Shared.Summary.Alerts;

public class HDDAlert : Alert<double>
{
    /// <summary>
    /// Last reading passed to IsAlert. Every path overwrites it, and its previous value decides
    /// whether a reading between AlertPercentMin and the threshold still counts.
    /// </summary>
    private double _DiskUsageSpacePercent;

    //=================================================================
    public HDDAlert(Common common)
        : base(Settings.LowDiskSpace.AlertPercent, Settings.LowDiskSpace.Duration, common)
    {
        this.Descriptor.Name = "HDD";
    }

    //=================================================================
    public override bool IsAlert(double value)
    {
        if (value > Threshold)
        {
            _DiskUsageSpacePercent = value;
            return true;
        }
        else
        {
            // For example, with a threshold of 90 and an AlertPercentMin of 85: 92 gives true. 88
            // then gives true because the stored 92 is above 90. A second 88 gives false because
            // the stored 88 is not above 90. A drop to 85 or below ends the alert at once.
            if (_DiskUsageSpacePercent > Threshold)
            {
                if (value > Settings.LowDiskSpace.AlertPercentMin)
                {
                    _DiskUsageSpacePercent = value;
                    return true;
                }
                else
                {
                    _DiskUsageSpacePercent = value;
                    return false;
                }
            }
            else
            {
                _DiskUsageSpacePercent = value;
                return false;
            }
        }
    }

    //=================================================================
    public override void Build(SummaryAlertInfo result)
    {
        AlertLowDiskSpace info = new AlertLowDiskSpace();
        info.AlertId = this.Descriptor.AlertId;
        info.Type = AlertType.LowDiskSpace.ToString();
        info.State = AlertState.Problem;
        info.Title = $"Used disk space > {Settings.LowDiskSpace.AlertPercent}%";
        info.Message = $"Used disk space > {Settings.LowDiskSpace.AlertPercent}%";
        info.BeginUtcTime = this.Descriptor.BeginUtcTime;
        info.EndUtcTime = this.Descriptor.EndUtcTime;
        info.Detail = new AlertLowDiskSpace.DetailData();

        AlertLowDiskSpace diskAlert = info;
        diskAlert.Detail.DiskUsageSpacePercent = (int)_DiskUsageSpacePercent;
        diskAlert.Detail.DiskThreshold = new AlertLowDiskSpace.DetailData.ThresholdData
        {
            MinDuration = this.MinDuration,
            MaxDiskUsageSpacePercent = (int)Threshold
        };
        
        DiskLetter diskInfo = HDDCollector.GetLastDriveInfo();

        // Used share of the drive as a percentage truncated to int. For example, 500 GB total and
        // 100 GB free give 400 / 5 = 80, so the free-space text shows 20%.
        int percent = (int)(((diskInfo?.TotalSpace - diskInfo?.AvailableFreeSpace))
                            / (diskInfo?.TotalSpace * 0.01)).Value;

        diskAlert.Detail.Disks = new[]
        {
            new AlertLowDiskSpace.DetailData.DiskData
            {
                // Sizes are divided by 1e9 and rounded to two decimals, so they are decimal
                // gigabytes. Trimming backslash and colon turns a letter such as C:\ into C.
                DiskFreeSpace = $"{Math.Round((diskInfo?.AvailableFreeSpace).Value / 1000000000.0, 2)} GB ({100 - percent}%)",
                DiskName = diskInfo?.VolumeLabel,
                DiskTotal = $"{Math.Round((diskInfo?.TotalSpace).Value / 1000000000.0, 2)} GB",
                DiskLetter = diskInfo?.LetterName.Trim(['\\',':']),
                DiskUsageSpace = $"{Math.Round((diskInfo?.TotalSpace - diskInfo.AvailableFreeSpace).Value / 1000000000.0, 2)} GB ({percent}%)",
                DiskUsageSpacePercent = percent,
                HddInfo = GetAdditionalInfo(diskInfo?.LetterName.Trim(['\\',':'])),
            }
        };
        diskAlert.UpdateData();
        result.CopyFrom(diskAlert);
    }

    public CYRORIO.Alert.Models.Data.HddInfo GetAdditionalInfo(string letterName)
    {
        
        try
        {
            // Each call builds two fresh helpers and reads the SMART and disk data again.
            List<HddSmartInfo> hddSmartInfos = new HddDataReadHelper(this).GetHddSmartInfo();
            List<CYRORIO.Stat.Models.Entities.HddInfo> hddInfos = new HddDataReadHelper(this).GetHddInfo(true);
            foreach (HddSmartInfo hddSmartInfo in hddSmartInfos)
            {
                foreach (CYRORIO.Stat.Models.Entities.HddInfo hddInfo in hddInfos)
                {
                    // A SMART entry and a disk entry are paired by DeviceId. The pair is chosen
                    // when one of the disk's drive letters, trimmed the same way as in Build,
                    // equals letterName, and the first such pair wins.
                    if (hddSmartInfo.Basic.DeviceId == hddInfo.Basic.DeviceId)
                    {
                        foreach (DiskLetter disk in hddInfo.DriveLetters)
                        {
                            if (letterName == disk.LetterName.Trim(['\\', ':']))
                            {
                                return new CYRORIO.Alert.Models.Data.HddInfo
                                {
                                    DeviceId = hddSmartInfo.Basic.DeviceId,
                                    PnpDeviceId = hddSmartInfo.Basic.PnpDeviceId,
                                    Model = hddSmartInfo.Basic.Model,
                                    Type = hddSmartInfo.Basic.Type,
                                    Serial = hddSmartInfo.Basic.Serial
                                };
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Error(ex);
        }
        // Reached when nothing matches or reading fails, so HddInfo on the report is null.
        return null;
    }

}
