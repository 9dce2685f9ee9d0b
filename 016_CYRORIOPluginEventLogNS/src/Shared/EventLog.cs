using CYRORIO.Plugin.Commands;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using Newtonsoft.Json;

namespace CYRORIO.Plugins.Shared.EventLogNS
{
    /// <summary>
    /// Event log provider: entry counts per log and type over a time depth (System.Diagnostics.EventLog).
    /// </summary>
    public class EventLog : DataProvider.DataProvider
    {
        public EventLog(Common common, bool localProvider) : base(common, localProvider) { MakeSynchronousExceptGroup = true; }
        public override void Initialization() { }
        public override void Terminate() { }

        public override void RegisterHandlers()
        {
            // The scheduled call also leaves the counts in ErrorCountsFile, which the summary reads.
            RegisterHandler(CommonCommandID.ScheduledCall, (command, response) =>
            {
                var info = GetEventLogInfo(global::CommonDefines.SettingsLogEvents.EventsTimeDeep).ToArray();
                File.WriteAllText(CommonPaths.ErrorCountsFile, JsonConvert.SerializeObject(info));
                return info;
            });
            RegisterHandler(CommonCommandID.GetInfo, (command, response) => GetEventLogInfo(global::CommonDefines.SettingsLogEvents.EventsTimeDeep).ToArray());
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
                    try
                    {
                        // Entries run oldest first: walk back from the newest until the depth is passed.
                        for (int i = log.Entries.Count - 1; i >= 0; i--)
                        {
                            var entry = log.Entries[i];
                            if (entry.TimeGenerated < since)
                                break;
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
                    }
                    catch (Exception e)
                    {
                        // A log that can't be read (Security without rights) keeps its zero counts.
                        Error(e);
                    }
                    result.Add(info);
                }
            }
            return result;
        }
    }
}
