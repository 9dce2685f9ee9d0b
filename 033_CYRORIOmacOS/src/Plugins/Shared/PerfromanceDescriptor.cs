/*
 * Plain data holders for performance samples. Each counter carries a name, description, numeric
 * value and instance text, and a list groups counters under one timestamp set to DateTime.UtcNow
 * when the list is created.
 */
using System;
using System.Collections.Generic;

namespace CYRORIO.macOS.Plugins.Shared
{
    public class PerfromanceDescriptor
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public double Value { get; set; }
        public string Instance { get; set; } = string.Empty;
        public PerfromanceDescriptor()
        {
        }
    }
    public class PerformanceDescriptorList
    {
        public DateTime DateTime { get; set; } = DateTime.UtcNow;
        public List<PerfromanceDescriptor> Counters { get; set; } = new List<PerfromanceDescriptor>();
        public PerformanceDescriptorList()
        { }
    }
}
