using System;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    public class TemperatureReader
    {
        /// <summary>
        /// Process-wide static values; -1000 acts as the not-yet-read marker for Temperature.
        /// </summary>
        public static string InstanceName { get; set; } = String.Empty;
        public static double Temperature { get; set; } = -1000;
        public static Exception Exception { get; set; } = null;
    }
}
