/*
 * Raises a not-updated summary alert when the reported update state string equals
 * SummaryState.Alarm, using the not-updated duration setting as its minimum duration. Build fills
 * an AlertNotUpdated record with a fixed title and message and the descriptor's begin and end
 * times, then copies it into the result.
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

public class UpdateAlert : Alert<string>
{
    public UpdateAlert( Common common ) : base( SummaryState.Alarm, Settings.NotUpdated.Duration, common )
    {
        Descriptor.Name = "Update";
    }

    public override bool IsAlert( string value )
    {
        // Uses an exact ordinal comparison, so null or any other state string is not an alert.
        return value == SummaryState.Alarm;
    }

    public override void Build( SummaryAlertInfo result )
    {
        var summaryAlert = new AlertNotUpdated { AlertId = Descriptor.AlertId };

        summaryAlert.Type = AlertType.NotUpdated.ToString();
        summaryAlert.State = AlertState.Problem;
        summaryAlert.Title = "Windows update service is disabled";
        summaryAlert.Message = "Windows update service is disabled";

        summaryAlert.BeginUtcTime = Descriptor.BeginUtcTime;
        summaryAlert.EndUtcTime = Descriptor.EndUtcTime;

        summaryAlert.Detail = new AlertNotUpdated.DetailData();
        // Only the minimum duration is recorded as the threshold.
        summaryAlert.Detail.DataThreshold = new AlertNotUpdated.DetailData.ThresholdData { MinDuration = MinDuration };

        summaryAlert.UpdateData();

        result.CopyFrom( summaryAlert );
    }
}
