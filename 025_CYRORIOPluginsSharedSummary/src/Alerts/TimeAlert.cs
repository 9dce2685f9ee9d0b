/*
 * Detects a system clock difference at or above the configured threshold and turns it into a
 * wrong-system-time summary alert. IsAlert records the difference for Build to report. Once the
 * alert is in its Finish stage, IsAlert keeps returning true for a few below-threshold readings
 * before clearing.
 */
using AlertCommon;
using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Base;
using CYRORIO.Alert.Models.Data;
using static CYRORIO.Plugins.CommonDefines.SettingsAlerts;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Stat.Models.Entities.Alerts;

namespace CYRORIO.Plugins.Shared.Summary.Alerts;

public class TimeAlert : Alert<TimeSpan>
{
    /// <summary>
    /// Holds the last over-threshold difference, truncated to whole seconds, which Build reports;
    /// it stays zero until IsAlert sees a reading at or above the threshold.
    /// </summary>
    private TimeSpan _Difference = new( 0, 0, 0 );

    /// <summary>
    /// Counts down the below-threshold readings in the Finish stage that still report an alert.
    /// </summary>
    private int _LastAlertState;

    private const int AlertStateDisableCnt = 3;

    public TimeAlert( Common common ) : base( Settings.WrongSystemTime.AlertWrongSystemTimeDifference,
        Settings.WrongSystemTime.Duration, common )
    {
        Descriptor.Name = "Time";
    }

    public override bool IsAlert( TimeSpan value )
    {
        if( value >= Threshold )
        {
            // Rebuilding from components drops the sub-second part, so 0:05:03.750 becomes
            // 0:05:03.
            _Difference = new TimeSpan( value.Days, value.Hours, value.Minutes, value.Seconds );

            if( Descriptor.Stage == AlertStage.Start )
            {
                Information( $"TIME ALERT FOUND with time difference: {_Difference}", false );
            }

            _LastAlertState = AlertStateDisableCnt;

            return true;
        }

        // With the counter reset to 3 by a hit, below-threshold readings give 2 (true), 1 (true),
        // then 0 (false), so the alert outlasts the hit by two readings.
        if( Descriptor.Stage == AlertStage.Finish )
        {
            _LastAlertState--;

            if( _LastAlertState > 0 )
            {
                return true;
            }

            // Clamps a negative count back to zero so repeated calls don't keep decreasing it.
            _LastAlertState = 0;

            return false;
        }

        return false;
    }

    public override void Build( SummaryAlertInfo result )
    {
        var summaryAlert = new AlertWrongSystemTime { AlertId = Descriptor.AlertId };

        summaryAlert.Type = AlertType.WrongSystemTime.ToString();
        summaryAlert.State = AlertState.Problem;
        summaryAlert.Title = "Incorrect System Time";
        summaryAlert.Message = "Incorrect System Time";

        summaryAlert.BeginUtcTime = Descriptor.BeginUtcTime;
        summaryAlert.EndUtcTime = Descriptor.EndUtcTime;

        summaryAlert.Detail = new AlertWrongSystemTime.DetailData();

        summaryAlert.Detail.Difference = _Difference;
        summaryAlert.Detail.TimeThreshold = new AlertWrongSystemTime.DetailData.ThresholdData { MinDuration = MinDuration, MaxDifference = Threshold };

        summaryAlert.UpdateData();

        // Marks the result as a new alert; UpdateAlert's Build leaves this flag untouched.
        result.IsNewAlert = true;
        result.CopyFrom( summaryAlert );
    }
}
