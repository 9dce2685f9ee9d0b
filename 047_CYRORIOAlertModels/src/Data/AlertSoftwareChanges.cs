using CYRORIO.Alert.Models.Base;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Serialization;
using static ak.am;

namespace CYRORIO.Alert.Models.Data
{
    /// <summary>
    /// Unlike the other alerts this one is not live, so it has no EndUtcTime.
    /// </summary>
    public class AlertSoftwareChanges : AlertDetailBase<AlertSoftwareChanges.DetailData>
    {
        public class DetailData
        {
            /// <summary>
            /// Starts as an empty list, so a new detail gives empty text rather than failing; JSON
            /// that sets it to null will still make GetDetails throw.
            /// </summary>
            public List<SoftwareChangesInfo> SoftwareChangesInfos { get; set; } = new List<SoftwareChangesInfo>();

            public class SoftwareChangesInfo
            {

                // The name of the software.

                public string Name { get; set; }

                // The description for this software.
                public string Description { get; set; }

                // The version of this software.
                public string Version { get; set; }

                // The vendor maintaining this software.
                public string Vendor { get; set; }

                // A message with the action and e.g. the security risk of the software.
                public string Action { get; set; }
            }
        }

        /// <summary>
        /// Builds readable text for each changed software; Vendor and Description lines appear only
        /// when they hold text, while Version and Action lines always appear, even if empty.
        /// </summary>
        public string GetDetails()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var info in Detail.SoftwareChangesInfos)
            {
                sb.AppendLine(info.Name);
                sb.AppendLine(r() + info.Version);
                if (!string.IsNullOrWhiteSpace(info.Vendor))
                {
                    sb.AppendLine(S() + info.Vendor);
                }
                if (!string.IsNullOrWhiteSpace(info.Description))
                {
                    sb.AppendLine(b() + info.Description);
                }
                sb.AppendLine(e() + info.Action);
            }
            return sb.ToString();
        }
    }
}
