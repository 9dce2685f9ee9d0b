/*
 * Formats a low disk space alert as text. The output is the overall disk usage percent, the
 * configured maximum percent, then four lines per lettered disk: letter and model, free, used and
 * total space. Size values are strings and are printed exactly as stored, with no unit conversion.
 * HddInfo is a standalone type holding drive identity fields; only its Model is read here.
 */
using CYRORIO.Alert.Models.Base;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Text.Json;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertLowDiskSpace : LiveAlertDetailBase<AlertLowDiskSpace.DetailData>
    {
        public string GetDetails()
        {
            var sb = new System.Text.StringBuilder();

            sb.AppendLine(string.Format(AlertStrings.Labels.UsagePercentFormat(), this.Detail.DiskUsageSpacePercent));
            sb.AppendLine(string.Format(AlertStrings.Labels.ThresholdPercentFormat(), this.Detail.DiskThreshold.MaxDiskUsageSpacePercent));

            foreach(var p in this.Detail.Disks)
            {
                // Disks with no letter are skipped entirely. For the rest, HddInfo must be
                // non-null because its Model is read without a check.
                if (!string.IsNullOrWhiteSpace(p.DiskLetter))
                {
                    sb.AppendLine(AlertStrings.Labels.DiskLetterLabel() + p.DiskLetter + AlertStrings.Labels.DiskModelSeparator() + p.HddInfo.Model);
                    sb.AppendLine(AlertStrings.Labels.DiskFreeSpaceLabel() + p.DiskFreeSpace);
                    sb.AppendLine(AlertStrings.Labels.DiskUsedSpaceLabel() + p.DiskUsageSpace);
                    sb.AppendLine(AlertStrings.Labels.DiskTotalLabel() + p.DiskTotal);
                }
            }

            return sb.ToString();
        }
        public class DetailData
        {
            public class ThresholdData
            {
                public int MaxDiskUsageSpacePercent { get; set; }
                public TimeSpan MinDuration { get; set; }
            }
            public class DiskData
            {
                public string DiskLetter { get; set; }
                public string DiskName { get; set; }
                /// <summary>
                /// The per-disk percentage is stored but not printed; only the overall
                /// DiskUsageSpacePercent appears in the output.
                /// </summary>
                public int DiskUsageSpacePercent { get; set; }
                public string DiskFreeSpace { get; set; }
                public string DiskUsageSpace { get; set; }
                public string DiskTotal { get; set; }
                public HddInfo HddInfo { get; set; }
            }
            public ThresholdData DiskThreshold { get; set; }
            public int DiskUsageSpacePercent { get; set; }
            public DiskData[] Disks { get; set; }
        }
    }
    /// <summary>
    /// Declared outside AlertLowDiskSpace, so other types in the namespace can reference it without
    /// qualification.
    /// </summary>
    public class HddInfo
    {
        public string DeviceId { get; set; }

        public string PnpDeviceId { get; set; }

        public string Model { get; set; }

        public string Type { get; set; }

        public string Serial { get; set; }
    }
}
