using CYRORIO.Plugin.Commands;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.Shared.EventLogNS
{
    /// <summary>
    /// Event log provider: per classic log, its settings and the counts of entries written within
    /// the given depth, by entry type (System.Diagnostics.EventLog, Windows only).
    /// </summary>
    public class EventLog : DataProvider.DataProvider
    {
        public EventLog(Common common, bool localProvider) : base(common, localProvider)
        {
        }

        public override void Initialization()
        {
        }

        public override void Terminate()
        {
        }

        public override void RegisterHandlers()
        {
            RegisterHandler(CommonCommandID.ScheduledCall, (command, response) => GetEventLogInfo(TimeSpan.FromDays(1)).ToArray());
            RegisterHandler(CommonCommandID.GetInfo, (command, response) => GetEventLogInfo(TimeSpan.FromDays(1)).ToArray());
        }

        public IEnumerable<EventLogInfo> GetEventLogInfo(TimeSpan depth)
        {
            var since = DateTime.Now - depth;
            var result = new List<EventLogInfo>();
            foreach (var log in System.Diagnostics.EventLog.GetEventLogs())
            {
                using (log)
                {
                    var info = new EventLogInfo
                    {
                        LogType = log.Log,
                        LogDisplayName = log.LogDisplayName,
                        MaximumKilobytes = log.MaximumKilobytes,
                        MinimumRetentionDays = log.MinimumRetentionDays
                    };
                    // Entries are in write order, so the scan stops at the first one older than the depth.
                    for (var i = log.Entries.Count - 1; i >= 0; i--)
                    {
                        var entry = log.Entries[i];
                        if (entry.TimeWritten < since) break;
                        info.TotalCount++;
                        switch (entry.EntryType)
                        {
                            case System.Diagnostics.EventLogEntryType.Error: info.ErrorCount++; break;
                            case System.Diagnostics.EventLogEntryType.Warning: info.WarningCount++; break;
                            case System.Diagnostics.EventLogEntryType.Information: info.InformationCount++; break;
                            case System.Diagnostics.EventLogEntryType.SuccessAudit: info.SuccessAuditCount++; break;
                            case System.Diagnostics.EventLogEntryType.FailureAudit: info.FailureAuditCount++; break;
                        }
                    }
                    result.Add(info);
                }
            }
            return result;
        }
    }
}
