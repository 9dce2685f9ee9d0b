/*
 * Formats a high CPU usage alert held in Detail as text. The output is the overall usage percent,
 * the configured maximum percent, a header line, then one line per named process. GetDetails reads
 * CpuThreshold and CpuProcesses without null checks, so both must be set before it is called.
 * CpuOtherProcesses and each process's ProcessDescription are carried in the data but not written
 * out.
 */
using CYRORIO.Alert.Models.Base;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Text.Json;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertHighCpuUsage : LiveAlertDetailBase<AlertHighCpuUsage.DetailData>
    {
        public string GetDetails()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(string.Format(AlertStrings.Labels.UsagePercentFormat(), this.Detail.CpuUsagePercent));
            // Prints the limit taken from the threshold, not a measured value; for example, usage
            // 93 with limit 90 gives two lines formatted from 93 and 90.
            sb.AppendLine(string.Format(AlertStrings.Labels.ThresholdPercentFormat(), this.Detail.CpuThreshold.MaxCpuUsagePercent));
            sb.AppendLine(AlertStrings.Labels.CpuProcessesHeader());
            
            foreach(var p in this.Detail.CpuProcesses)
            {
                // Processes with no name are skipped, so the listing can have fewer lines than
                // CpuProcesses has entries; an empty array leaves only the header.
                if(!string.IsNullOrWhiteSpace(p.ProcessName)) 
                {
                    sb.AppendLine(string.Format(AlertStrings.Labels.ProcessUsageFormat(), p.ProcessName, p.CpuUsagePercent));
                }
            }

            return sb.ToString();
        }
        public class DetailData
        {
            public class ThresholdData
            {
                public int MaxCpuUsagePercent { get; set; }
                public TimeSpan MinDuration { get; set; }
            }
            public class ProcessData
            {
                public string ProcessName { get; set; }
                public string ProcessDescription { get; set; }
                public int CpuUsagePercent { get; set; }
            }
            public class OtherProcessesData
            {
                public int UsagePercent { get; set; }
                public int Count { get; set; }

            }
            public ThresholdData CpuThreshold { get; set; }
            public int CpuUsagePercent { get; set; }
            public ProcessData[] CpuProcesses { get; set; }
            public OtherProcessesData CpuOtherProcesses { get; set; }


        }
    }
}
