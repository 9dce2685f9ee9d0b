/*
 * Raises a high-CPU-temperature alert when the thermal pressure level it is given equals Critical,
 * and turns an active alert into a SummaryAlertInfo record. The threshold is fixed at Critical,
 * and the required duration is read from the HighTemperature settings when the alert is
 * constructed.
 */
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.AlertCommon;
using System;
using Root = CYRORIO.Root;

using CYRORIO.macOS.Common.Models;

namespace CYRORIO.macOS.Plugins.Shared.Alerts
{
    using Alert = CYRORIO.Alert.Models;
    using Stat = CYRORIO.Stat.Models;

    public class TemperatureAlert : global::AlertCommon.Alert<TemperaturePressureLevel>
    {
        public TemperatureAlert(Root.Common common) : base(TemperaturePressureLevel.Critical, SettingsAlerts.Settings.HighTemperature.Duration, common)
        {
            Descriptor.Name = $"High Temperature";
        }
        /// <summary>
        /// Matches by equality only, so Serious or any other level never counts toward this alert.
        /// </summary>
        public override bool IsAlert(TemperaturePressureLevel value)
        {
            if (value == Threshold)
            {
                return true;
            }
            return false;
        }
        public override void Build(Stat.Entities.SummaryAlertInfo result)
        {
            Alert.Data.AlertHighTemperature alert = new Alert.Data.AlertHighTemperature();

            alert.AlertId = Descriptor.AlertId;
            alert.Type = Alert.AlertType.HighTemperature.ToString();
            alert.State = Alert.AlertState.Problem;
            alert.Title = "High CPU Temperature";
            // TotalMinutes is a double, so a 90-second duration prints as 1.5 minutes.
            alert.Message = $"CPU temperature is critical for {SettingsAlerts.Settings.HighTemperature.Duration.TotalMinutes} minutes";
            alert.BeginUtcTime = Descriptor.BeginUtcTime;
            alert.EndUtcTime = Descriptor.EndUtcTime;
            alert.Detail = new Alert.Data.AlertHighTemperature.DetailData();
            alert.UpdateData();

            result.CopyFrom(alert);
        }

    }
}
