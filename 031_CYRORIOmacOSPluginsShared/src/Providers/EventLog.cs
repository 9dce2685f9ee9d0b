using CYRORIO.macOS.Common.OSDataReaders;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.macOS.Plugins.Shared
{
    /// <summary>
    /// Data provider for the macOS event log: crash reports (.ips, .crash) of the system and users,
    /// gathered into the agent's crash reports folder. GetInfo counts them; GetEvents returns each
    /// report's header and text.
    /// </summary>
    public class EventLog : CYRORIO.DataProvider.DataProvider
    {
        public DiagnosticReportsReader Reports { get; set; }

        public EventLog(CYRORIO.Root.Common common, bool localProvider) : base(common, localProvider) { }

        public override void Initialization()
        {
            Reports = new DiagnosticReportsReader { ErrorEvent = Error };
        }

        public override void Terminate() { }

        public override void RegisterHandlers()
        {
            RegisterHandler("ScheduledCall", (command, response) => GetInfo());
            RegisterHandler("GetInfo", (command, response) => GetInfo());
            RegisterHandler("GetEvents", (command, response) => GetEvents());
        }

        /// <summary>
        /// The system scan stops at the first folder it can't list; the agent's folder is read again
        /// so what was copied before still counts.
        /// </summary>
        private KeyValuePair<DateTime, string>[] Scan()
        {
            lock (Reports)
            {
                Reports.ScanAllSystemPaths();
                Reports.ScanOnlyCrashReportsDir();
                return Reports.ResultFiles.ToArray();
            }
        }

        public EventLogInfo[] GetInfo()
        {
            var files = Scan();
            return [new EventLogInfo { LogType = "DiagnosticReports", LogDisplayName = "Crash reports", TotalCount = files.Length, ErrorCount = files.Length }];
        }

        public CrashReportInfo[] GetEvents() =>
            Scan().Select(f =>
            {
                var extractor = new DiagnisticReportsExtractor();
                extractor.Extract(f.Value);
                return new CrashReportInfo { Name = Path.GetFileName(f.Value), TimeGenerated = f.Key, Text = extractor.Result };
            }).ToArray();
    }

    public class CrashReportInfo
    {
        public string Name { get; set; }
        public DateTime TimeGenerated { get; set; }
        public string Text { get; set; }
    }
}
