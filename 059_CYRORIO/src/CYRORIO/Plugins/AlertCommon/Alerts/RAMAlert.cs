/*
 * Specializes ResourceUsageAlert for memory: thresholds, duration and selected processes come from
 * the high-memory settings, the per-process usage value maps onto MemoryUsagePercent, and a
 * key-to-text map supplies labels for serialized details. GetAlertConfig is static so
 * RAMCollectorBase builds its collector with the same thresholds without creating an alert.
 */
using CYRORIO.Root;
using System.Collections.Generic;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Models.Entities;
using CYRORIO.Alert.Models;

namespace CYRORIO.Plugins.AlertCommon.Alerts
{
    public class RAMAlert : ResourceUsageAlert
    {
        /// <summary>
        /// GetAlertConfig is evaluated before the base constructor runs, so the settings are read
        /// once per instance, at construction.
        /// </summary>
        public RAMAlert(Common common) : base(GetAlertConfig(), common)
        {
            Descriptor.Name = AlertSettings.RamDescription();
        }

        public static ResourceUsageAlertConfig GetAlertConfig()
        {
            // KeepAlertStateStepsCount below is 1 on every platform, unlike CPUAlert, which uses
            // three steps on Windows.
            return new ResourceUsageAlertConfig
            {
                AlertType = AlertType.HighMemoryUsage,
                ResourceTitle = AlertSettings.RamDescription(),
                AlertPercent = SettingsAlerts.Settings.HighMemoryUsage.AlertPercent,
                AlertPercentMin = SettingsAlerts.Settings.HighMemoryUsage.AlertPercentMin,
                WarningPercent = SettingsAlerts.Settings.HighMemoryUsage.WarningPercent,
                Duration = SettingsAlerts.Settings.HighMemoryUsage.Duration,
                SelectedProcesses = SettingsAlerts.Settings.HighMemoryUsage.SelectedProcesses,
                KeepAlertStateStepsCount = 1
            };
        }

        protected override string ProcessesListFileName => AlertSettings.RAMProcessesListJsonFileName();

        /// <summary>
        /// This getter and SetProcessPercent below let the shared base code read and overwrite the
        /// memory figure of a process record without knowing which resource it handles.
        /// </summary>
        protected override double GetProcessUsage(ProcessRuntimeInfoEx process)
        {
            return process.MemoryUsagePercent;
        }

        protected override void SetProcessPercent(ProcessRuntimeInfoEx process, double value)
        {
            process.MemoryUsagePercent = value;
        }
        /// <summary>
        /// Indexer-style entries overwrite instead of throwing, so if two of the key methods return
        /// the same string the later entry silently wins.
        /// </summary>
        protected override Dictionary<string, string> GetDetailsSerializationMap()
        {
            return new Dictionary<string, string>()
            {
                [AlertSettings.AlertType()] = AlertSettings.AlertTypeHighMemoryUsage(),
                [AlertSettings.BeginTime()] = AlertSettings.MemoryUsageAverageText(),
                [AlertSettings.ProcessUsageAverage()] = AlertSettings.ProcessAverageMemoryUsageText(),
                [AlertSettings.ProcessUsagePercent()] = AlertSettings.PprocessMemoryUsagePercentText(),
                [AlertSettings.ProcessUsageAverageText()] = AlertSettings.ProcessAverageMemoryUsageText(),

                [AlertSettings.UsageAverage()] = AlertSettings.MemoryUsageAverageText(),
                [AlertSettings.UsagePercent()] = AlertSettings.MemoryUsagePercentText(),
                [AlertSettings.UsagePercentText()] = AlertSettings.ProcessAverageMemoryUsageText(),

                [AlertSettings.ProcessName()] = AlertSettings.MemoryUsageAverageText(),
                [AlertSettings.RAMProcessMemoryUsagePercent()] = AlertSettings.ProcessMemoryUsageAverageText()
            };
        }
    }
}
