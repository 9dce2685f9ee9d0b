/*
 * Builds the CPU usage summary from per-process runtime data. It sums the CPU percentages of the
 * processes, caps the sum at 100 and averages it with the previous reading. It then sets OK,
 * Warning or Alarm against the HighCpuUsage thresholds, and an alarm stays latched until usage
 * falls to AlertPercentMin or below. Both the previous reading and the alarm latch are kept
 * between calls, so each reading depends on the call before it. The constructor makes one call
 * right away, so the first real request already has a previous reading to average with.
 */
using System;
using System.Collections.Generic;
using CYRORIO.Root;
using AlertCommon;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Plugins.Shared.Runtime;
using CYRORIO.Plugins.CommonDefines;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    /// <summary>
    /// Collect data about CPU usage
    /// </summary>
    public class CPUCollector : Common
    {
        public ProcessesMonitor ProcessesMonitor { get; set; }

        public CPUCollector(Common common) : base(common)
        {
            ProcessesMonitor = new();

            try
            {
                // The first call seeds _LastTotalCPUUsagePercent and the alarm latch. Any
                // exception here is logged through Error and the object is still built.
                GetSummaryStateInfo();

                Sleep(1000);
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public double GetTotalCPUUsagePercent(List<ProcessRuntimeInfo> processesWithTotal)
        {
            var totalCPUUsagePercent = 0.0;

            foreach (var p in processesWithTotal)
            {
                // Entries whose ProcessId is zero or below are skipped, so no such row in the list
                // adds to the sum.
                if (p.ProcessId > 0)
                {
                    totalCPUUsagePercent += p.CPUUsagePercent;
                }
            }
            if (totalCPUUsagePercent > 100)
            {
                totalCPUUsagePercent = 100;
            }

            //При каждом запросе усредняем с предыдущим - для нивелирования резких скачков.
            var midValue = (_LastTotalCPUUsagePercent + totalCPUUsagePercent) / 2;
            // The raw capped sum is stored, not the averaged one. For example, a previous sum of
            // 40 and a current sum of 80 returns 60, and a second 80 then returns 80. Right after
            // construction the previous value is 0.
            _LastTotalCPUUsagePercent = totalCPUUsagePercent;
            return Math.Round(midValue, 2);
        }

        public double LastTotalCPUUsagePercent { get; private set; }
        double _LastTotalCPUUsagePercent;
        /// <summary>
        /// Alarm latch used by GetSummaryStateInfo for hysteresis between calls.
        /// </summary>
        private bool _LastAlarmState = false;
        public SummaryStateInfoExt GetSummaryStateInfo()
        {
            var result = new SummaryStateInfo()
            {
                Title = "CPU usage percentage:",
                State = SummaryState.Pending,
                Description = "Pending",
                ExtData = new[] { new KeyValueData() { Key = "AlertPercent", Value = $"{SettingsAlerts.Settings.HighCpuUsage.AlertPercent}" }
                }
            };

            try
            {
                var processes = ProcessesMonitor.GetProcessesInfo();

                var summaryConverter = new SummaryConverters();
                var processesWithTotal = summaryConverter.ProcListToModelFormat(processes);
                LastTotalCPUUsagePercent = GetTotalCPUUsagePercent(processesWithTotal);

                result.Value = LastTotalCPUUsagePercent.ToString();
                result.State = SummaryState.OK;
                result.Description = "Ok";

                if (LastTotalCPUUsagePercent > SettingsAlerts.Settings.HighCpuUsage.WarningPercent)
                {
                    result.State = SummaryState.Warning;
                    result.Description = "Warning";
                }

                // This check runs after the warning check, so Alarm overrides Warning when both
                // limits are exceeded.
                if (LastTotalCPUUsagePercent > SettingsAlerts.Settings.HighCpuUsage.AlertPercent)
                {
                    result.State = SummaryState.Alarm;
                    result.Description = "Alarm";
                    _LastAlarmState = true;                    
                }

                // Once latched, Alarm is kept while usage stays above AlertPercentMin. With
                // AlertPercent 90 and AlertPercentMin 70, a reading of 95 latches, 80 stays Alarm,
                // and 65 clears the latch while keeping the state set above.
                if (_LastAlarmState)
                {                    
                    if (LastTotalCPUUsagePercent > SettingsAlerts.Settings.HighCpuUsage.AlertPercentMin)
                    {
                        result.State = SummaryState.Alarm;
                        result.Description = "Alarm";
                    }
                    else
                    {
                        _LastAlarmState = false;
                    }
                }

                return new SummaryStateInfoExt()
                {
                    SummaryStateInfo = result,
                    ProcessRuntimeInfoListWithTotal = processesWithTotal,
                };
            }
            catch (Exception ex)
            {
                // On failure the result carries no process list, and State is Alarm with "N/A".
                result.State = SummaryState.Alarm;
                result.Description = "N/A";
                Error(ex);
            }

            return new SummaryStateInfoExt()
            {
                SummaryStateInfo = result,
            };
        }
    }
}
