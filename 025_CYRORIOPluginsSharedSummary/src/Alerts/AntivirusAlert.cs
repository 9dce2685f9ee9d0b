/*
 * Raises the no-antivirus alert. A reading counts only when it equals the threshold given to the
 * base, SummaryState.Alarm. Build copies the base descriptor's id and time span, plus the minimum
 * duration, into an AlertNoAntivirus record, then copies that record into the caller's
 * SummaryAlertInfo.
 */
using AlertCommon;
using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Data;
using static CYRORIO.Plugins.CommonDefines.SettingsAlerts;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.Shared.Summary.Alerts;

public class AntivirusAlert : Alert<string>
{
    //=================================================================
    public AntivirusAlert(Common common)
        : base(SummaryState.Alarm, Settings.NoAntivirus.Duration, common)
    {
        this.Descriptor.Name = "Antivirus";
    }

    //=================================================================
    public override bool IsAlert(string value)
    {
        // Uses string equality, so any other state, including null, is not an alert.
        return (value == this.Threshold);
    }

    //=================================================================
    public override void Build(SummaryAlertInfo result)
    {

        AlertNoAntivirus alert = new AlertNoAntivirus();
        alert.AlertId = this.Descriptor.AlertId;
        alert.Type = AlertType.NoAntivirus.ToString();
        alert.State = CYRORIO.Alert.Models.AlertState.Problem;
        alert.Title = $"Antivirus not found or not running";
        alert.Message = $"Antivirus not found or not running";
        alert.BeginUtcTime = this.Descriptor.BeginUtcTime;
        alert.EndUtcTime = this.Descriptor.EndUtcTime;
        alert.Detail = new AlertNoAntivirus.DetailData();

        AlertNoAntivirus noAntivirus = alert;
        noAntivirus.Detail.DataThreshold = new AlertNoAntivirus.DetailData.ThresholdData
        {
            MinDuration = this.MinDuration
        };
        // Runs before CopyFrom, so the copied record carries whatever UpdateData derives from the
        // fields set above.
        noAntivirus.UpdateData();
        result.CopyFrom(noAntivirus);
    }

}
