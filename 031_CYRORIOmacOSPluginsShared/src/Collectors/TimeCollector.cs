/*
 * Measures how far the local UTC clock is from the server's UTC time, which it gets through
 * ExternalContext, and keeps the absolute gap in LastTimeOffset. Once the try is entered, the
 * returned summary is OK and shows the local time with its zone offset, whether or not the server
 * time was available. The gap itself is only logged and stored.
 */
using System;
using Root = CYRORIO.Root;
using CYRORIO.Plugins.CommonDefines;

namespace CYRORIO.macOS.Plugins.Shared.Collectors
{
    using Stat = CYRORIO.Stat.Models;

    public class TimeCollector : Root.Common
    {
        public TimeSpan LastTimeOffset { get; set; } = new TimeSpan(0, 0, 0);

        public TimeCollector(Root.Common common) : base(common)
        {
        }
        public Stat.Entities.SummaryStateInfo GetSummaryStateInfo()
        {
            Stat.Entities.SummaryStateInfo result = new Stat.Entities.SummaryStateInfo() { Title = "System time", State = Stat.Entities.SummaryState.NotAvailable, Description = "System time", Value = string.Empty };

            try
            {
                // Reset first, so a missing server time yields zero instead of the previous
                // offset.
                LastTimeOffset = new TimeSpan(0, 0, 0);
                DateTime currentTime = DateTime.UtcNow;
                DateTime? dtServer = ExternalContext?.GetServerUtcTime();

                result.State = Stat.Entities.SummaryState.OK;
                result.Value = TimeZoneHelper.GetDateTimeWithOffsetString();
                // A null context, a null server time, or DateTime.MinValue or MaxValue are all
                // treated as having no server answer.
                if (ExternalContext != null && dtServer != null && dtServer != DateTime.MinValue && dtServer != DateTime.MaxValue)
                {
                    
                    // Subtracting the earlier time from the later one keeps the offset
                    // non-negative. Server 12:00:10 against client 12:00:00, or the reverse, both
                    // give 00:00:10.
                    if (dtServer > currentTime)
                    {
                        LastTimeOffset = dtServer.Value.Subtract(currentTime);
                    }
                    else
                    {
                        LastTimeOffset = currentTime.Subtract(dtServer.Value);
                    }
                }
                else
                {
                    Error("ExternalContext is NULL when GetServerUtcTime calling...");
                }
                Information($"UTC Time from server {dtServer} UTC Time from client {currentTime} TimeOffset {LastTimeOffset}");
            }
            catch (Exception e)
            {
                Error(e);
            }

            return result;
        }
    }

}
