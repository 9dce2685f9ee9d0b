using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Xml.Linq;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Stat.Models.Entities;
using WMIHelper;

namespace CYRORIO.Plugins.Shared.Antivirus
{
    /// <summary>Antivirus products registered with the Windows Security Center (WMI root\SecurityCenter2).</summary>
    public class Antivirus
    {
        private readonly LoggerWrapper _logger;

        public Antivirus(LoggerWrapper logger)
        {
            _logger = logger;
        }

        public List<AntivirusInfo> GetAntivirusInfo()
        {
            return WmiHelper.QueryWMI(new ManagementScope(@"\\.\root\SecurityCenter2"), new ObjectQuery("SELECT * FROM AntiVirusProduct"), mo =>
            {
                var state = (uint)mo.GetPropertyInt64("productState");
                // productState: bits 12-13 of the second byte say whether real-time protection is
                // on; the low byte is 0x00 when the signatures are up to date.
                return new AntivirusInfo
                {
                    Type = DefenderType.Antivirus,
                    DisplayName = mo.GetPropertyStr("displayName"),
                    InstanceGuid = mo.GetPropertyStr("instanceGuid"),
                    PathToSignedProductExe = mo.GetPropertyStr("pathToSignedProductExe"),
                    PathToSignedReportingExe = mo.GetPropertyStr("pathToSignedReportingExe"),
                    TimeStamp = mo.GetPropertyStr("timestamp"),
                    ProductState = state,
                    Enabled = ((state >> 8) & 0x30) == 0x10,
                    UpToDate = (state & 0xFF) == 0x00
                };
            }).ToList();
        }
    }

    /// <summary>Microsoft Defender Operational log events about threats.</summary>
    public enum AntivirusLogEventID
    {
        Malware_detected = 1116,
        Malware_action_taken = 1117,
        Malware_action_failed = 1118,
        Malware_action_critically_failed = 1119
    }

    /// <summary>Position in the Defender log: the last record id read (null: none yet).</summary>
    public class LogEntryBookmark
    {
        public long? RecordId { get; set; }

        public static LogEntryBookmark FromString(string s) =>
            new LogEntryBookmark { RecordId = long.TryParse(s?.Trim(), out var id) ? id : null };

        public static string ToString(LogEntryBookmark bookmark) => bookmark?.RecordId?.ToString() ?? string.Empty;
    }

    public class LogEntry
    {
        public int Id { get; set; }
        public DateTime? TimeCreated { get; set; }
        public string Message { get; set; }
        public IDictionary<string, string> Properties { get; set; }
        public LogEntryBookmark Bookmark { get; set; }
    }

    public static class EventLogScanner
    {
        public const string LogName = "Microsoft-Windows-Windows Defender/Operational";

        /// <summary>The threat events written after the bookmark, oldest first.</summary>
        public static IEnumerable<LogEntry> ReadEvents(LogEntryBookmark bookmark)
        {
            var ids = string.Join(" or ", Enum.GetValues<AntivirusLogEventID>().Select(id => $"EventID={(int)id}"));
            var after = bookmark?.RecordId is long r ? $" and EventRecordID>{r}" : "";
            using var reader = new EventLogReader(new EventLogQuery(LogName, PathType.LogName, $"*[System[({ids}){after}]]"));
            for (var record = reader.ReadEvent(); record != null; record = reader.ReadEvent())
            {
                using (record)
                {
                    var data = XElement.Parse(record.ToXml()).Descendants().Where(e => e.Name.LocalName == "Data" && e.Attribute("Name") != null);
                    yield return new LogEntry
                    {
                        Id = record.Id,
                        TimeCreated = record.TimeCreated,
                        Message = record.FormatDescription(),
                        Properties = data.GroupBy(e => e.Attribute("Name").Value).ToDictionary(g => g.Key, g => g.First().Value),
                        Bookmark = new LogEntryBookmark { RecordId = record.RecordId }
                    };
                }
            }
        }
    }
}
