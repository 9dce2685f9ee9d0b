/*
 * Specializes ResourceUsageAlert for processor load: it builds the thresholds from the high-CPU
 * settings, names the per-process list file, maps the generic per-process usage value onto
 * CPUUsagePercent and supplies display text for the serialized details. GetAlertConfig is static
 * so CPUCollectorBase can build a collector with the same thresholds without creating an alert.
 */
using CYRORIO.Root;
using System.Collections.Generic;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Models.Entities;
using CYRORIO.Alert.Models;

namespace CYRORIO.Plugins.AlertCommon.Alerts
{
    public class CPUAlert : ResourceUsageAlert
    {
        /// <summary>
        /// GetAlertConfig is evaluated before the base constructor runs, so the settings are read
        /// once per instance, at construction.
        /// </summary>
        public CPUAlert(Common common) : base(GetAlertConfig(), common)
        {
            Descriptor.Name = AlertSettings.CpuDescription();
        }

        public static ResourceUsageAlertConfig GetAlertConfig()
        {
            // KeepAlertStateStepsCount below is 3 on Windows and 1 on every other system, while
            // RAMAlert uses 1 everywhere.
            return new ResourceUsageAlertConfig
            {
                AlertType = AlertType.HighCpuUsage,
                ResourceTitle = AlertSettings.CpuDescription(),
                AlertPercent = SettingsAlerts.Settings.HighCpuUsage.AlertPercent,
                AlertPercentMin = SettingsAlerts.Settings.HighCpuUsage.AlertPercentMin,
                WarningPercent = SettingsAlerts.Settings.HighCpuUsage.WarningPercent,
                Duration = SettingsAlerts.Settings.HighCpuUsage.Duration,
                SelectedProcesses = SettingsAlerts.Settings.HighCpuUsage.SelectedProcesses,
                KeepAlertStateStepsCount = OperatingSystem.IsWindows() ? 3 : 1
            };
        }

        protected override string ProcessesListFileName => AlertSettings.CPUProcessesListJsonFileName();

        /// <summary>
        /// This getter and SetProcessPercent below let the shared base code read and overwrite the
        /// CPU figure of a process record without knowing which resource it handles.
        /// </summary>
        protected override double GetProcessUsage(ProcessRuntimeInfoEx process)
        {
            return process.CPUUsagePercent;
        }

        protected override void SetProcessPercent(ProcessRuntimeInfoEx process, double value)
        {
            process.CPUUsagePercent = value;
        }
        /// <summary>
        /// Indexer-style entries overwrite instead of throwing, so if two of the key methods return
        /// the same string the later entry silently wins.
        /// </summary>
        protected override Dictionary<string, string> GetDetailsSerializationMap()
        {
            return new Dictionary<string, string>()
            {
                [AlertSettings.AlertType()] = AlertSettings.AlertTypeHighCpuUsage(),
                [AlertSettings.BeginTime()] = AlertSettings.CpuUsageAverageText(),
                [AlertSettings.ProcessUsageAverage()] = AlertSettings.ProcessAverageCpuUsageText(),
                [AlertSettings.ProcessUsagePercent()] = AlertSettings.ProcessCpuUsagePercentText(),
                [AlertSettings.ProcessUsageAverageText()] = AlertSettings.ProcessAverageCpuUsageText(),

                [AlertSettings.UsageAverage()] = AlertSettings.CpuUsageAverageText(),
                [AlertSettings.UsagePercent()] = AlertSettings.CpuUsagePercentText(),
                [AlertSettings.UsagePercentText()] = AlertSettings.ProcessAverageCpuUsageText(),

                [AlertSettings.ProcessName()] = AlertSettings.CpuUsageAverageText(),
                [AlertSettings.CPUProcessCpuUsagePercent()] = AlertSettings.ProcessCpuUsageAverageText()
            };
        }
    }
}
