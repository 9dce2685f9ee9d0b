/*
 * Builds the memory usage summary. It smooths MemoryExplorer.MemoryUsagePercent over the last
 * three readings, rounds the result to two decimals and sets OK, Warning or Alarm against the
 * HighMemoryUsage thresholds. As in the CPU summary, an alarm stays latched until usage falls to
 * AlertPercentMin or below. The process list is read and returned alongside the state. The
 * constructor makes one priming call. If MemoryExplorer cannot be created, the error is logged and
 * the property stays null, so later calls end in the "N/A" branch.
 */
using CYRORIO.Plugins.Extensions.MemoryExp;
using CYRORIO.Plugins.Shared.Runtime;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using System;
using CYRORIO.Plugins.CommonDefines;
using AlertCommon;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    public class RAMCollector : Common
    {
        public ProcessesMonitor ProcessesMonitor { get; set; }
        public MemoryExplorer MemoryExplorer { get; set; }
        /// <summary>
        /// Three-reading moving average; its window persists across calls.
        /// </summary>
        readonly Mean _Mean = new(3);
        public RAMCollector(Common common) : base(common)
        {
            ProcessesMonitor = new ProcessesMonitor();
            try
            {
                MemoryExplorer = new MemoryExplorer(new LoggerWrapper(ExternalContext.GetLogger()));

                // The priming call puts a first reading into the average and sets the alarm latch.
                GetSummaryStateInfo();

                Sleep(100);
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public double LastTotalRAMUsagePercent { get; private set; }
        bool _LastAlarmState = false;
        public SummaryStateInfoExt GetSummaryStateInfo()
        {
            var result = new SummaryStateInfo()
            {
                Title = "Memory usage percentage:",
                State = SummaryState.Pending,
                Description = "Pending",
                ExtData = new[] { new KeyValueData() { Key = "AlertPercent", Value = $"{SettingsAlerts.Settings.HighMemoryUsage.AlertPercent}" }
                }
            };

            try
            {
                var processes = ProcessesMonitor.GetProcessesInfo();
                var summaryConverter = new SummaryConverters();
                var processesWithTotal = summaryConverter.ProcListToModelFormat(processes);

                // For example, readings of 60, 70 and 80 give 60, 65 and 70 on successive calls.
                LastTotalRAMUsagePercent = Math.Round(_Mean.Calc(MemoryExplorer.MemoryUsagePercent), 2);
                result.Value = LastTotalRAMUsagePercent.ToString();
                result.State = SummaryState.OK;
                result.Description = "Ok";

                if (LastTotalRAMUsagePercent > SettingsAlerts.Settings.HighMemoryUsage.WarningPercent)
                {
                    result.State = SummaryState.Warning;
                    result.Description = "Warning";
                }

                // Alarm overrides Warning and latches _LastAlarmState for the next calls.
                if (LastTotalRAMUsagePercent > SettingsAlerts.Settings.HighMemoryUsage.AlertPercent)
                {
                    result.State = SummaryState.Alarm;
                    result.Description = "Alarm";
                    _LastAlarmState = true;
                }

                // With AlertPercent 90 and AlertPercentMin 75, readings of 92, 80 and 70 give
                // Alarm, Alarm, and then the Warning-level state with the latch cleared.
                if (_LastAlarmState)
                {
                    if (LastTotalRAMUsagePercent > SettingsAlerts.Settings.HighMemoryUsage.AlertPercentMin)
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
                // Any failure, including a null MemoryExplorer, gives Alarm with "N/A" and no
                // process list.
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
