/*
 * Raises a high-CPU alert with hysteresis. IsAlert latches once a sample exceeds Threshold, and it
 * keeps returning true while later samples stay above AlertPercentMin. Build turns the latched
 * state into an AlertHighCpuUsage. That alert carries the last value above Threshold, the
 * threshold settings and a per-process breakdown taken from Processes. The caller must assign
 * Processes before Build runs, or the alert goes out without process details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlertCommon;
using CYRORIO.Alert.Models.Data;
using CYRORIO.macOS.Common;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.macOS.Plugins.Shared
{
    public class CPUAlert : Alert<Double>
    {
        /// <summary>
        /// Updated only when a sample is above Threshold, so samples in the hysteresis band never
        /// overwrite it and Build reports the latest breaching value.
        /// </summary>
        private double _LastAlertValue;
        /// <summary>
        /// Latch read by IsAlert: set on a breach, cleared only when a latched sample falls to or
        /// below AlertPercentMin.
        /// </summary>
        private Boolean _LastAlertState = false;
        public CPUAlert(CYRORIO.Root.Common common)
            : base(Plugins.CommonDefines.SettingsAlerts.Settings.HighCpuUsage.AlertPercent, Plugins.CommonDefines.SettingsAlerts.Settings.HighCpuUsage.Duration, common)
        {
            Descriptor.Name = "CPU";
        }

        /// <summary>
        /// Snapshot of running processes read by Build; null or empty leaves CpuProcesses and
        /// CpuOtherProcesses unset.
        /// </summary>
        public ProcessDescriptor[] Processes { get; set; }
        /// <summary>
        /// Example with Threshold 90 and AlertPercentMin 70: 95 returns true and is stored, then 80
        /// returns true (latched), then 60 returns false and clears the latch, so a following 80
        /// returns false.
        /// </summary>
        public override bool IsAlert(double value)
        {
            if (value > Threshold)
            {
                _LastAlertValue = value;
                _LastAlertState = true;
                return true;
            }

            if (_LastAlertState) //Если Текущие ало есть, то...
            {
                if (value > CommonDefines.SettingsAlerts.Settings.HighCpuUsage.AlertPercentMin)
                {
                    return true;
                }
                _LastAlertState = false;
                return false;
            }


            return false;
        }


        public override void Build(SummaryAlertInfo result)
        {

            var alert_HighCpuUsage = new Alert.Models.Data.AlertHighCpuUsage();
            alert_HighCpuUsage.AlertId = Descriptor.AlertId;
            alert_HighCpuUsage.Type = Alert.Models.AlertType.HighCpuUsage.ToString();
            alert_HighCpuUsage.State = Alert.Models.AlertState.Problem;
            // Title and Message read the percent and duration from settings, not from the
            // Threshold field, so both texts follow the settings.
            alert_HighCpuUsage.Title = $"CPU Usage > {CommonDefines.SettingsAlerts.Settings.HighCpuUsage.AlertPercent}% for  {CommonDefines.SettingsAlerts.Settings.HighCpuUsage.Duration.TotalMinutes}  minutes";
            alert_HighCpuUsage.Message = $"CPU Usage > {CommonDefines.SettingsAlerts.Settings.HighCpuUsage.AlertPercent}% for  {CommonDefines.SettingsAlerts.Settings.HighCpuUsage.Duration.TotalMinutes}  minutes";
            alert_HighCpuUsage.BeginUtcTime = Descriptor.BeginUtcTime;
            alert_HighCpuUsage.EndUtcTime = Descriptor.EndUtcTime;
            alert_HighCpuUsage.Detail = new Alert.Models.Data.AlertHighCpuUsage.DetailData();

            //Высокая загрузка процессора
            var alert = alert_HighCpuUsage;

            // Casting to int truncates, so a threshold of 85.9 is reported as 85.
            alert.Detail.CpuThreshold = new Alert.Models.Data.AlertHighCpuUsage.DetailData.ThresholdData()
            {
                MaxCpuUsagePercent = (int)Threshold,
                MinDuration = this.MinDuration,
            };
            var usage = _LastAlertValue;
            alert.Detail.CpuUsagePercent = (int)usage;

            //заполняем список процессов
            var list = new List<Alert.Models.Data.AlertHighCpuUsage.DetailData.ProcessData>();
            var processes = new List<ProcessDescriptor>();
            try
            {
                if (Processes != null && Processes.Length > 0 && true)
                {
                    foreach (var item in Processes)
                    {
                        processes.Add(item);
                    }
                    // Ordering uses CPUUsageRaw while the reported figures come from CPUUsage, so
                    // the list is ranked on the raw value.
                    processes = processes.OrderByDescending(x => x.CPUUsageRaw).ToList();

                    var i = 0;
                    int otherCount = 0;
                    double otherUsage = 0;
                    foreach (var process in processes)
                    {
                        // Example with a limit of 5 and 8 processes: the top 5 are listed
                        // individually and the remaining 3 are folded into CpuOtherProcesses.
                        if (i < CommonDefines.SettingsReports.ProcessesMaxCountForReport)
                            list.Add(new Alert.Models.Data.AlertHighCpuUsage.DetailData.ProcessData()
                            {
                                CpuUsagePercent = new CYRORIO.macOS.Tools.To(null).Int(process.CPUUsage),
                                ProcessName = process.Name,
                            });
                        else
                        {
                            // Each remainder is truncated to int before summing, so 0.6 plus 0.7
                            // adds up to 0, not 1.
                            otherUsage += (int)new CYRORIO.macOS.Tools.To(null).Double(process.CPUUsage);
                            otherCount++;
                        }
                        i++;
                    }

                    //Добавляем остальные процессы в группу
                    alert.Detail.CpuOtherProcesses = new Alert.Models.Data.AlertHighCpuUsage.DetailData.OtherProcessesData()
                    {
                        Count = otherCount,
                        UsagePercent = (int)otherUsage
                    };
                    alert.Detail.CpuProcesses = list.ToArray();
                }
            }
            catch (Exception ex) { Error(ex); }
            // Reached even when building the process list throws; the exception goes to Error and
            // the alert is still sent without process details.
            alert.UpdateData();
            result.CopyFrom(alert);
        }
    }
}
