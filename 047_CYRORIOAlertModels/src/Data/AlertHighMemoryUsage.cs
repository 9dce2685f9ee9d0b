/*
 * Formats a high memory usage alert as text in the same layout as the CPU alert. The output is the
 * overall memory usage percent, the maximum percent from MemoryThreshold, a header, then one line
 * per named process with its own percentage. MemoryThreshold and MemoryProcesses are read without
 * null checks and must be populated before GetDetails is called. MemoryOtherProcesses and
 * ProcessDescription are stored but not printed.
 */
using CYRORIO.Alert.Models.Base;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Text.Json;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertHighMemoryUsage : LiveAlertDetailBase<AlertHighMemoryUsage.DetailData>
    {
        public string GetDetails()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(string.Format(AlertStrings.Labels.UsagePercentFormat(), this.Detail.MemoryUsagePercent));
            sb.AppendLine(string.Format(AlertStrings.Labels.ThresholdPercentFormat(), this.Detail.MemoryThreshold.MaxMemoryUsagePercent));
            sb.AppendLine(AlertStrings.Labels.MemoryProcessesHeader());

            foreach (var p in this.Detail.MemoryProcesses)
            {
                // Unnamed processes produce no line at all, so they are never listed even when
                // their percentage is high.
                if (!string.IsNullOrWhiteSpace(p.ProcessName))
                {
                    sb.AppendLine(string.Format(AlertStrings.Labels.ProcessUsageFormat(), p.ProcessName, p.MemoryUsagePercent));
                }
            }

            return sb.ToString();
        }
        public class DetailData
        {
            public class ThresholdData
            {
                public int MaxMemoryUsagePercent { get; set; }
                public TimeSpan MinDuration { get; set; }
            }
            public class ProcessData
            {
                public string ProcessName { get; set; }
                public string ProcessDescription { get; set; }
                public int MemoryUsagePercent { get; set; }
            }
            public class OtherProcessesData
            {
                public int UsagePercent { get; set; }
                public int Count { get; set; }
            }
            public ThresholdData MemoryThreshold { get; set; }
            public int MemoryUsagePercent { get; set; }
            /// <summary>
            /// Holds an aggregate usage percent and a count for the remaining processes; GetDetails
            /// does not read it.
            /// </summary>
            public OtherProcessesData MemoryOtherProcesses { get; set; }
            public ProcessData[] MemoryProcesses { get; set; }


        }
    }
}
