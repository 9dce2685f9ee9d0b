/*
 * Raises a wrong-system-time alert when the clock difference passed to IsAlert reaches the
 * configured maximum, and turns the alert into a SummaryAlertInfo record. IsAlert stores the
 * latest over-threshold difference in _Difference. Build later copies it into the alert detail
 * together with the threshold and the minimum duration, so Build reports whatever IsAlert saw most
 * recently.
 */
using System;
using Root = CYRORIO.Root;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.AlertCommon;
using AlertCommon;


namespace CYRORIO.macOS.Plugins.Shared.Alerts
{
    using Alert = CYRORIO.Alert.Models;
    using Stat = CYRORIO.Stat.Models;

    public class TimeAlert : global::AlertCommon.Alert<TimeSpan>
    {
        /// <summary>
        /// Starts at zero and keeps its last over-threshold value when later checks fall below the
        /// threshold.
        /// </summary>
        private TimeSpan _Difference = new TimeSpan(0,0,0);
        public TimeAlert(Root.Common common) : base(SettingsAlerts.Settings.WrongSystemTime.AlertWrongSystemTimeDifference, SettingsAlerts.Settings.WrongSystemTime.Duration, common)
        {
            Descriptor.Name = "Time";
        }
        public override bool IsAlert(TimeSpan value)
        {
            bool result = value >= Threshold;

            if (result)
            {
                // Rebuilding the value from days, hours, minutes and seconds drops the sub-second
                // part, so 00:05:03.750 becomes 00:05:03.
                _Difference = new TimeSpan(value.Days, value.Hours, value.Minutes, value.Seconds);
                if (Descriptor.Stage == AlertStage.Increasing)
                {
                    Information($"TIME ALERT FOUND with time difference: {_Difference}");
                }
            }
            return result;
        }
        public override void Build(Stat.Entities.SummaryAlertInfo result)
        {
            Alert.Data.AlertWrongSystemTime alert = new Alert.Data.AlertWrongSystemTime();

            alert.AlertId = Descriptor.AlertId;
            alert.Type = Alert.AlertType.WrongSystemTime.ToString();
            alert.State = Alert.AlertState.Problem;
            alert.Title = $"Incorrect System Time";
            alert.Message = $"Incorrect System Time";
            alert.BeginUtcTime = Descriptor.BeginUtcTime;
            alert.EndUtcTime = Descriptor.EndUtcTime;
            alert.Detail = new Alert.Data.AlertWrongSystemTime.DetailData();
            alert.Detail.Difference = _Difference;
            alert.Detail.TimeThreshold = new Alert.Data.AlertWrongSystemTime.DetailData.ThresholdData()
            {
                MinDuration = MinDuration,
                MaxDifference = Threshold
            };


            alert.UpdateData();

            // Every record built here is marked as a new alert.
            result.IsNewAlert = true;
            result.CopyFrom(alert);
        }
    }
}
