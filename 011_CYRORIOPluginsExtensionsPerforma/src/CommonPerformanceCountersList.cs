using System;
using System.Collections.Generic;

namespace CYRORIO.Plugins.Extensions.PerformanceCounters
{
    /// <summary>
    /// This class is used to access to common performance counters list.
    /// </summary>
    public class CommonPerformanceCountersList
    {
        /// <summary>
        /// Universal Time Coordinated (UTC) DateTime the results were given.
        /// </summary>
        public DateTime DateTime { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// The list starts empty and keeps entries in the order they were added, including
        /// duplicates.
        /// </summary>
        public List<PerformanceCounterDescriptor> Counters { get; set; } = new List<PerformanceCounterDescriptor>();
        /// <summary>
        /// This returns the same instance so that calls can be chained; the descriptor is added as
        /// given, without copying.
        /// </summary>
        public CommonPerformanceCountersList Add(PerformanceCounterDescriptor descriptor)
        {
            this.Counters.Add(descriptor);
            return this;
        }
    }
}
