/*
 * Summarises the event log as the number of crash reports found by DiagnosticReportsReader that
 * are dated today or later. Any such report turns the state to Warning.
 */
using System;
using Root = CYRORIO.Root;
using CYRORIO.macOS.Common.Models;
using CYRORIO.macOS.Common.OSDataReaders;

namespace CYRORIO.macOS.Plugins.Shared.Collectors
{
    using Stat = CYRORIO.Stat.Models;

    public class EventLogCollector : Root.Common
    {
        public DiagnosticReportsReader Reports { get; set; } = new DiagnosticReportsReader();
        public EventLogCollector(Root.Common common) : base(common)
        {
        }
        public Stat.Entities.SummaryStateInfo GetSummaryStateInfo()
        {
            Stat.Entities.SummaryStateInfo result = new Stat.Entities.SummaryStateInfo() { Title = "EventLog", State = Stat.Entities.SummaryState.Pending, Description = "Pending" };
            // The reader is reused across calls and rescanned each time. There is no try here, so
            // a scan failure propagates to the caller instead of leaving a Pending result.
            Reports.ScanOnlyCrashReportsDir();

            int count = 0;
            foreach (var item in Reports.ResultFiles)
            {
                // DateTime.Today is local midnight, so a report keyed at any time today counts,
                // while one keyed at 23:59 yesterday does not.
                if (DateTime.Today <= item.Key)
                {
                    count++;
                }
            }
            if(count > 0)
            {
                result.State = Stat.Entities.SummaryState.Warning;
                result.Description = "Found diagnostic error reports";
            }
            else
            {
                result.State = Stat.Entities.SummaryState.OK;
                result.Description = "OK";
            }
            result.Value = count.ToString();
            return result;
        }
    }
}
