/*
 * Holds the detail payload of an antivirus-activity alert, which is a minimum-duration threshold
 * and an array of events, and renders those events as plain text. GetDetails reads the events from
 * the inherited Detail and writes one labelled block per event, in array order.
 */
using CYRORIO.Alert.Models.Base;
using System;
using System.Text;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertAntivirusActivity : AlertDetailBase<AlertAntivirusActivity.DetailData>
    {
        public class DetailData
        {
            public class ThresholdData
            {
                public TimeSpan MinDuration { get; set; }
            }

            public ThresholdData? DataThreshold { get; set; }

            public Event[]? Events { get; set; }
        }

        /// <summary>
        /// Return a pre-formatted "Details" for the alert
        /// </summary>
        /// <returns>A string suitable for using in "Details" section of messages</returns>
        public string GetDetails()
        {
            StringBuilder sb = new();
            // A null Events array is treated as empty, so the result is then an empty string.
            foreach (var d in Detail.Events ?? Array.Empty<Event>())
            {
                // Each block opens with a blank line, which separates consecutive events.
                sb.AppendLine();
                sb.AppendLine(d.Type + " " + d.ObjectName);
                sb.AppendLine("Message    : " + d.Message);
                sb.AppendLine("ThreatName : " + d.ThreatName);
                sb.AppendLine("Severity   : " + d.SeverityName);
                sb.AppendLine("Category   : " + d.CategoryName);
                // Path, process and error lines appear only when their value has non-whitespace
                // text. The lines before this one print even when their value is null, leaving
                // just the label.
                if (!string.IsNullOrWhiteSpace(d.Path))
                {
                    sb.AppendLine("Path       : " + d.Path);
                }
                if (!string.IsNullOrWhiteSpace(d.ProcessName))
                {
                    sb.AppendLine("Process    : " + d.ProcessName);
                }
                if (!string.IsNullOrWhiteSpace(d.ActionName))
                {
                    // Status is tied to Action: it prints only with a non-blank ActionName, even
                    // when ActionStatus itself is empty.
                    sb.AppendLine("Action     : " + d.ActionName);
                    sb.AppendLine("Status     : " + d.ActionStatus);
                }
                if (!string.IsNullOrWhiteSpace(d.ErrorDescription))
                {
                    sb.AppendLine("Error     : " + d.ErrorDescription);
                }
                sb.AppendLine($"Date       : {d.DateTime} UTC");
            }
            return sb.ToString();
        }
    }
}
