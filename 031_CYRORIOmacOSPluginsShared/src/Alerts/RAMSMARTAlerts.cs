using CYRORIO.macOS.Common;
using CYRORIO.macOS.Tools;
using CYRORIO.Plugins.CommonDefines;
using Root = CYRORIO.Root;
using Data = CYRORIO.Alert.Models.Data;

namespace CYRORIO.macOS.Plugins.Shared.Alerts
{
    using SummaryAlertInfo = CYRORIO.Stat.Models.Entities.SummaryAlertInfo;

    /// <summary>
    /// High RAM usage alert; value is the used percentage, and alerting continues after a breach
    /// while usage stays above AlertPercentMin. The detail names the processes using most memory.
    /// </summary>
    public class RAMAlert : global::AlertCommon.Alert<double>
    {
        private double _LastAlertValue;
        private bool _LastAlertState;

        public RAMAlert(Root.Common common)
            : base(SettingsAlerts.Settings.HighMemoryUsage.AlertPercent, SettingsAlerts.Settings.HighMemoryUsage.Duration, common)
        {
            Descriptor.Name = "RAM";
        }

        public ProcessDescriptor[] Processes { get; set; }

        public override bool IsAlert(double value)
        {
            if (value > Threshold || (_LastAlertState && value > SettingsAlerts.Settings.HighMemoryUsage.AlertPercentMin))
            {
                _LastAlertValue = value;
                return _LastAlertState = true;
            }
            return _LastAlertState = false;
        }

        public override void Build(SummaryAlertInfo result)
        {
            var title = $"Memory Usage > {Threshold}% for {MinDuration.TotalMinutes} minutes";
            var processes = (Processes ?? []).OrderByDescending(p => p.RAMUsageRaw).ToArray();
            var top = processes.Take(global::CommonDefines.SettingsReports.ProcessesMaxCountForReport).ToArray();
            var alert = new Data.AlertHighMemoryUsage
            {
                AlertId = Descriptor.AlertId,
                Type = CYRORIO.Alert.Models.AlertType.HighMemoryUsage.ToString(),
                State = CYRORIO.Alert.Models.AlertState.Problem,
                Title = title,
                Message = title,
                BeginUtcTime = Descriptor.BeginUtcTime,
                EndUtcTime = Descriptor.EndUtcTime,
                Detail = new Data.AlertHighMemoryUsage.DetailData
                {
                    MemoryThreshold = new() { MaxMemoryUsagePercent = (int)Threshold, MinDuration = MinDuration },
                    MemoryUsagePercent = (int)_LastAlertValue,
                    MemoryProcesses = top.Select(p => new Data.AlertHighMemoryUsage.DetailData.ProcessData { ProcessName = p.Name, MemoryUsagePercent = new To().Int(p.RAMUsage) }).ToArray(),
                    MemoryOtherProcesses = new() { Count = processes.Length - top.Length, UsagePercent = (int)processes.Skip(top.Length).Sum(p => p.RAMUsageRaw) }
                }
            };
            alert.UpdateData();
            result.CopyFrom(alert);
        }
    }

    /// <summary>
    /// SMART alert; the value is true while every disk is healthy.
    /// </summary>
    public class SMARTAlert : global::AlertCommon.Alert<bool>
    {
        public SMARTAlert(Root.Common common) : base(false, SettingsAlerts.Settings.SmartNotHealthy.Duration, common)
        {
            Descriptor.Name = "SMART";
        }

        public override bool IsAlert(bool healthy) => healthy == Threshold;

        public override void Build(SummaryAlertInfo result)
        {
            var alert = new Data.AlertSmartNotHealthy
            {
                AlertId = Descriptor.AlertId,
                Type = CYRORIO.Alert.Models.AlertType.SmartNotHealthy.ToString(),
                State = CYRORIO.Alert.Models.AlertState.Problem,
                Title = "SMART status is not healthy",
                Message = "SMART status is not healthy",
                BeginUtcTime = Descriptor.BeginUtcTime,
                EndUtcTime = Descriptor.EndUtcTime,
                Detail = new Data.AlertSmartNotHealthy.DetailData { DataThreshold = new() { MinDuration = MinDuration }, SMARTData = [] }
            };
            alert.UpdateData();
            result.CopyFrom(alert);
        }
    }
}
