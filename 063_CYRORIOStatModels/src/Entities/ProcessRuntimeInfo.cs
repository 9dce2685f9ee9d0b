/*
 * Describes one running process as a flat record for an Elasticsearch index, tagged with StatType
 * "runtime". Each field carries a NEST mapping attribute that fixes its index type and field name.
 * Nothing here computes or checks values, so whatever the collector assigns is indexed as is.
 */
using Nest;
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities {
    [StatType("runtime")]
    public class ProcessRuntimeInfo {
        private int parentId = default;
        private int processId = default;
        private string name = default;
        private long physicalMemoryUsage = default;
        private long totalProcessorTime = default;
        private double cPUUsagePercent = default;

        [Number(NumberType.Integer, Name = "ParentId")]
        public int ParentId {
            get => parentId;
            set => parentId = value;
        }

        [Number(NumberType.Integer, Name = "ProcessId")]
        public int ProcessId {
            get => processId;
            set => processId = value;
        }

        /// <summary>
        /// Name is indexed as one whole keyword, not as analyzed text, and the normalizer named
        /// lowercase is applied to its terms.
        /// </summary>
        [PropertyName("Name"), Keyword(Normalizer = "lowercase")]
        public string Name {
            get => name;
            set => name = value;
        }

        [Number(NumberType.Long, Name = "PhysicalMemoryUsage")]
        public long PhysicalMemoryUsage {
            get => physicalMemoryUsage;
            set => physicalMemoryUsage = value;
        }

        [Number(NumberType.Long, Name = "TotalProcessorTime")]
        public long TotalProcessorTime {
            get => totalProcessorTime;
            set => totalProcessorTime = value;
        }

        [Number(NumberType.Double, Name = "CPUUsagePercent")]
        public double CPUUsagePercent { get => cPUUsagePercent; set => cPUUsagePercent = value; }
    }
}
