/*
 * Works out when the host last booted from the system tick counter and caches that time.
 * GetOsBootTime calls GetOsUptimeInfo and stores LastBoot in a static field only if DataIsValid
 * passes.
 */
using System;

namespace CYRORIO.Plugins.CommonDefines
{
    public class HostOperationSystemUptimeInfo
    {
        public DateTime LastBoot { get; set; }
        public TimeSpan SystemUptime { get; set; }
        public bool DataIsValid => LastBoot > DateTime.MinValue;
    }

    public class HostOperationSystemInfo : HostOperationSystemUptimeInfo
    {
        public string OsName { get; set; }
    }

    public class HostHelperBase
    {
        private static DateTime? _osBootTime;

        public static HostOperationSystemUptimeInfo GetOsUptimeInfo()
        {
            // TickCount64 counts milliseconds since system start, so 90000 gives 90 seconds of
            // uptime and LastBoot is 90 seconds before now.
            TimeSpan uptime = TimeSpan.FromMilliseconds((ulong)Environment.TickCount64);
            return new HostOperationSystemUptimeInfo()
            {
                LastBoot = DateTime.Now.Subtract(uptime),
                SystemUptime = uptime
            };
        }

        public static DateTime? GetOsBootTime()
        {
            // An invalid result is not cached, so the next call computes it again.
            if (!_osBootTime.HasValue)
            {
                var osUptimeInfo = GetOsUptimeInfo();
                if (osUptimeInfo.DataIsValid)
                {
                    _osBootTime = osUptimeInfo.LastBoot;
                }
            }
            return _osBootTime;
        }

    }
}
