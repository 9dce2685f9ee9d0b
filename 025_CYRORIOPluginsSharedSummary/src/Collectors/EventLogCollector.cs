/*
 * Reports event log error counts as a summary state. Refresh runs once at construction and again
 * on each poll. It first tries the cached counts file, and if that file is missing, older than
 * TimeReadLimit, unreadable or deserializes to null, it queries the logs live. The live path first
 * checks that the EventLog service exists and is running. Both paths give Warning when any log's
 * count exceeds MaxLogsWarningsCount and Alarm when any exceeds MaxLogsErrorsCount, and they list
 * each log's count in Description.
 */
using AlertCommon;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Extensions.ServicesExp;
using CYRORIO.Plugins.Shared.EventLogNS;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using System;
using System.Collections.Generic;
using System.IO;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    public class EventLogCollector : SummaryStateCollector
    {
        public EventLogCollector(TimeSpan dueTime, TimeSpan period, Common common) : base(dueTime, period, common, "EVENT LOG")
        {
            // Refresh runs before PollingStart, so a result is put before the first poll.
            Refresh();
            PollingStart();
        }
        public override void Refresh()
        {
            PutResult(new SummaryStateInfoExt()
            {
                SummaryStateInfo = GetSummaryStateInfo(),
            });
        }
        public SummaryStateInfo GetSummaryStateInfo()
        {
            var result = GetEventLogSummaryInfoFromFile();
            // A null result means the cache could not be used, so the live query is made instead.
            if (result == null)
            {
                result = GetEventLogSummaryInfo();
            }
            return result;
        }

        /// <summary>
        /// Getting cache data from file (if we have a file that is not too old).
        /// </summary>
        /// <returns></returns>
        public SummaryStateInfo GetEventLogSummaryInfoFromFile()
        {
            var result = new SummaryStateInfo()
            {
                Title = "EventLog",
                State = SummaryState.Pending,
                Description = "Pending"
            };

            try
            {
                if (!File.Exists(CommonPaths.ErrorCountsFile))
                {
                    return null;
                }

                var currentTime = DateTime.Now;
                var fileInfoCreatedTime = File.GetLastWriteTime(CommonPaths.ErrorCountsFile);
                var timeSpanFromLastRecord = currentTime.Subtract(fileInfoCreatedTime);

                // With the default limit of 14,400,000 ms, a file last written five hours ago
                // (18,000,000 ms) is ignored and null is returned.
                if (timeSpanFromLastRecord.TotalMilliseconds > TimeReadLimit)
                {
                    return null;
                }

                var eventLogInfoList = Deserialize<List<EventLogInfo>>(File.ReadAllText(CommonPaths.ErrorCountsFile));
                if (eventLogInfoList == null)
                {
                    return null;
                }

                result.State = SummaryState.OK;
                result.Description = "Total errors per day: ";

                foreach (var i in eventLogInfoList)
                {
                    // The warning pass runs over the whole list before the alarm pass, so Alarm
                    // always wins over Warning whatever the order of the logs.
                    if (i.ErrorCount > global::CommonDefines.SettingsLogEvents.MaxLogsWarningsCount)
                    {
                        result.State = SummaryState.Warning;
                    }
                }

                // The highest single count becomes Value. Only this cached path sets Value; the
                // live path leaves it unset.
                var errorCountMax = 0;
                foreach (var i in eventLogInfoList)
                {
                    if (i.ErrorCount > errorCountMax)
                    {
                        errorCountMax = i.ErrorCount;
                    }
                    if (i.ErrorCount > global::CommonDefines.SettingsLogEvents.MaxLogsErrorsCount)
                    {
                        result.State = SummaryState.Alarm;
                    }
                    // " Events" is removed case-insensitively, so a log type of "Application
                    // Events" with 3 errors adds "Application - 3, ".
                    result.Description += $"{i.LogType.Replace(" Events", "", StringComparison.InvariantCultureIgnoreCase)} - {i.ErrorCount}, ";
                }
                result.Value = errorCountMax.ToString();

                // Trim removes the trailing space and Trim(',') then removes the comma, so
                // "...System - 0, " becomes "...System - 0." An empty list gives "Total errors per
                // day:.".
                result.Description = result.Description.Trim();
                result.Description = result.Description.Trim(',');
                result.Description += ".";
            }
            catch (Exception ex)
            {
                Error(ex);
                // Any read or parse failure is logged and returns null, which falls back to the
                // live query.
                return null;
            }

            return result;
        }
        public SummaryStateInfo GetEventLogSummaryInfo()
        {
            var result = new SummaryStateInfo()
            {
                Title = "EventLog",
                State = SummaryState.Pending,
                Description = "Pending"
            };

            try
            {
                var serviceHelper = new ServicesHelper();
                // A missing or stopped service gives Alarm and returns at once without reading any
                // logs.
                if (!serviceHelper.FindServiceByName("EventLog"))
                {
                    result.State = SummaryState.Alarm;
                    result.Description = "Service is not found";
                    return result;
                }

                var isRunning = serviceHelper.IsRunning();
                if (!isRunning.Value)
                {
                    result.State = SummaryState.Alarm;
                    result.Description = "The service is not running";
                    return result;
                }

                result.State = SummaryState.OK;
                result.Description = "Total errors per day: ";

                // Error counts are gathered over the EventsTimeDeep window from settings.
                var eventLogInfoList = new EventLog(this, true).GetEventLogInfo(
                    global::CommonDefines.SettingsLogEvents.EventsTimeDeep);

                foreach (var i in eventLogInfoList)
                {
                    if (i.ErrorCount > global::CommonDefines.SettingsLogEvents.MaxLogsWarningsCount)
                    {
                        result.State = SummaryState.Warning;
                    }
                }

                foreach (var i in eventLogInfoList)
                {
                    if (i.ErrorCount > global::CommonDefines.SettingsLogEvents.MaxLogsErrorsCount)
                    {
                        result.State = SummaryState.Alarm;
                    }
                    // The live path labels each log with LogDisplayName, while the cached path
                    // uses LogType with " Events" removed.
                    result.Description += $"{i.LogDisplayName} - {i.ErrorCount}, ";
                }

                result.Description = result.Description.Trim();
                result.Description = result.Description.Trim(',');
                result.Description += ".";
            }
            catch (Exception ex)
            {
                // The exception message becomes the visible description.
                result.State = SummaryState.Alarm;
                result.Description = ex.Message;
                Error(ex);
            }

            return result;
        }

        /// <summary>
        /// Four hours, that is 14,400,000 ms, is the most a cache file's last write time may trail
        /// the current time.
        /// </summary>
        public double TimeReadLimit { get; set; } = new TimeSpan(4, 0, 0).TotalMilliseconds;
    }
}
