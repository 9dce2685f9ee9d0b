/*
 * Raises a high CPU temperature alert when a reading exceeds the configured limit, and builds its
 * report. Build reads TemperatureReader at build time, so the detail shows the current temperature
 * rather than the sample that triggered the alert.
 */
using AlertCommon;

using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Base;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Shared.Summary.Collectors;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Stat.Models.Entities.Alerts;

namespace CYRORIO.Plugins.Shared.Summary.Alerts
{
	public class TemperatureAlert : Alert<double>
	{
		public TemperatureAlert(Common common) : 
			base(SettingsAlerts.Settings.HighTemperature.AlertHighTemperature,
				SettingsAlerts.Settings.HighTemperature.Duration,
				common)
		{
			Descriptor.Name = "High Temperature";
		}

		/// <summary>
		/// Compares with the setting directly, with no hysteresis. A value equal to the limit does
		/// not alert.
		/// </summary>
		public override bool IsAlert(double value)
		{
			return value > SettingsAlerts.Settings.HighTemperature.AlertHighTemperature;
		}

		public override void Build(SummaryAlertInfo result)
		{
			// The message gives the limit in Celsius and Fahrenheit. For example, a limit of 80
			// becomes 80 × 9 / 5 + 32 = 176.
			AlertHighTemperature alert = new AlertHighTemperature
			{
				AlertId = Descriptor.AlertId,
				Type = AlertType.HighTemperature.ToString(),
				State = AlertState.Problem,
				Title = "High CPU Temperature",
				Message = $"CPU temperature > {SettingsAlerts.Settings.HighTemperature.AlertHighTemperature}°C ({SettingsAlerts.Settings.HighTemperature.AlertHighTemperature * 9.0 / 5.0 + 32.0}°F)  for {SettingsAlerts.Settings.HighTemperature.Duration.TotalMinutes} minutes",
				BeginUtcTime = Descriptor.BeginUtcTime,
				EndUtcTime = Descriptor.EndUtcTime,
				Detail = new AlertHighTemperature.DetailData()
			};

			alert.Detail.Threshold = new AlertHighTemperature.DetailData.ThresholdData
			{
				MaxTemperature = Threshold,
				MinDuration = MinDuration
			};

			alert.Detail.TemperatureInfos.Add(new AlertHighTemperature.DetailData.TemperatureInfo
			{
				InstanceName = TemperatureReader.InstanceName,
				CurrentTemperature = TemperatureReader.Temperature
			});

			alert.UpdateData();
			result.CopyFrom(alert);
		}
	}
}
