/*
 * Raises a used-disk-space alert from a percentage sample, with a short hysteresis band above
 * AlertPercentMin. Processing(value, total, available) stores the byte sizes before handing the
 * percentage to the base Processing, so the sizes are in place when the base processing runs.
 * Build produces an AlertLowDiskSpace with one disk entry, whose sizes and percentages are derived
 * from TotalSize and AvailableFreeSpace.
 */
using System;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using AlertCommon;

namespace CYRORIO.macOS.Plugins.Shared
{
    public class HDDAlert : Alert<Double>
    {
        public HDDAlert(CYRORIO.Root.Common common)
            : base(Plugins.CommonDefines.SettingsAlerts.Settings.LowDiskSpace.AlertPercent, Plugins.CommonDefines.SettingsAlerts.Settings.LowDiskSpace.Duration, common)
        {
            Descriptor.Name = "HDD";
        }

        /// <summary>
        /// Overwritten on every IsAlert call, so it holds the previous sample for the band check
        /// and the latest sample for Build.
        /// </summary>
        private double _DiskUsageSpacePercent;
        /// <summary>
        /// Example with Threshold 90 and AlertPercentMin 80: a previous stored 95 followed by 85
        /// returns true, while a previous stored 70 followed by 85 returns false.
        /// </summary>
        public override bool IsAlert(double value)
        {
            if (value > Threshold)
            {
                _DiskUsageSpacePercent = value;
                return true;
            }

            //Если проблемно, алертим остальное время
            if (_DiskUsageSpacePercent > Threshold && value > CommonDefines.SettingsAlerts.Settings.LowDiskSpace.AlertPercentMin)
            {
                _DiskUsageSpacePercent = value;
                return true;
            }

            _DiskUsageSpacePercent = value;
            return false;
        }

        public long TotalSize { get; set; }
        public long AvailableFreeSpace { get; set; }

        /// <summary>
        /// Sizes must be in bytes; Build divides them by 10^9 to show GB.
        /// </summary>
        public void Processing(double value, long total, long available)
        {
            TotalSize = total;
            AvailableFreeSpace = available;
            Processing(value);
        }

        public override void Build(SummaryAlertInfo result)
        {
            var alert_LowDiskSpace = new Alert.Models.Data.AlertLowDiskSpace();
            alert_LowDiskSpace.AlertId = Descriptor.AlertId;
            alert_LowDiskSpace.Type = Alert.Models.AlertType.LowDiskSpace.ToString();
            alert_LowDiskSpace.State = Alert.Models.AlertState.Problem;
            alert_LowDiskSpace.Title = $"Used disk space > {CommonDefines.SettingsAlerts.Settings.LowDiskSpace.AlertPercent}%";
            alert_LowDiskSpace.Message = $"Used disk space > {CommonDefines.SettingsAlerts.Settings.LowDiskSpace.AlertPercent}%";
            alert_LowDiskSpace.BeginUtcTime = Descriptor.BeginUtcTime;
            alert_LowDiskSpace.EndUtcTime = Descriptor.EndUtcTime;
            alert_LowDiskSpace.Detail = new Alert.Models.Data.AlertLowDiskSpace.DetailData();

            var alert = alert_LowDiskSpace;

            alert.Detail.DiskUsageSpacePercent = (int)this._DiskUsageSpacePercent;
            alert.Detail.DiskThreshold = new Alert.Models.Data.AlertLowDiskSpace.DetailData.ThresholdData()
            {
                MinDuration = this.MinDuration,
                MaxDiskUsageSpacePercent = (int)Threshold
            };

            // p is the used percentage truncated to int. Example: 500 GB total with 100 GB free
            // gives 400e9 / 5e9 = 80.
            int p = (int)((TotalSize - AvailableFreeSpace) / (TotalSize * 0.01));
            alert.Detail.Disks = new Alert.Models.Data.AlertLowDiskSpace.DetailData.DiskData[] {
                new Alert.Models.Data.AlertLowDiskSpace.DetailData.DiskData()
                {
                    // Sizes are shown in decimal GB rounded to two places. The free percentage is
                    // 100 - p, so truncation lost from p is added to the free side.
                    DiskFreeSpace=$"{Math.Round(AvailableFreeSpace/(double)1000000000,2)} GB ({100-p}%)",
                    DiskName = "",
                    DiskTotal=$"{Math.Round(TotalSize/(double)1000000000,2) } GB",
                    DiskLetter="",
                    DiskUsageSpace=$"{Math.Round((TotalSize-AvailableFreeSpace)/(double)1000000000,2)} GB ({p}%)",
                    DiskUsageSpacePercent=p,
                    HddInfo = GetAdditionalInfo()
                }
            };
            


            alert.UpdateData();

            result.CopyFrom(alert);
        }

        public CYRORIO.Alert.Models.Data.HddInfo? GetAdditionalInfo()
        {
            var hddInfo = (CYRORIO.Alert.Models.Data.HddInfo?)null;
            return hddInfo;
        }
    }
}
