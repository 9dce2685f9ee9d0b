using CYRORIO.Alert.Models.Base;
using System;
using System.Text;
using static ak.am;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertWrongSystemTime : LiveAlertDetailBase<AlertWrongSystemTime.DetailData>
    {
        public class DetailData
        {
            public ThresholdData TimeThreshold { get; set; }

            /// <summary>
            /// The difference between system and server time.
            /// </summary>
            public TimeSpan Difference { get; set; }

            public class ThresholdData
            {
                public TimeSpan MaxDifference { get; set; }

                /// <summary>
                /// The period of time the alert trigger state must active before alert will trigger.
                /// </summary>
                public TimeSpan MinDuration { get; set; }
            }
        }

        /// <summary>
        /// Builds two lines of text, the measured difference and the allowed maximum, each
        /// formatted into a template string.
        /// </summary>
        public string GetDetails()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(s(), Detail.Difference));
            // Throws if TimeThreshold is null, which JSON lacking that field would leave it.
            sb.AppendLine(string.Format(T(), Detail.TimeThreshold.MaxDifference));
            return sb.ToString();
        }
    }
}
