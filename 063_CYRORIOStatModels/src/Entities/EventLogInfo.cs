/*
 * Describes one event log and its counts per entry type as an Elasticsearch document through NEST
 * attribute mappings. Each attribute fixes the stored field name and type, so the index does not
 * rely on inferred mapping.
 */
using CYRORIO.Stat.Models.Attributes;
using Nest;

namespace CYRORIO.Stat.Models.Entities
{
    [StatType("eventtotal", true, true)]
    public class EventLogInfo
    {
        /// <summary>
        /// Keyword fields with the lowercase normalizer are indexed as single lowercased terms.
        /// Term queries and aggregations on LogType therefore match regardless of case, while the
        /// stored source keeps the original casing.
        /// </summary>
        [PropertyName("LogType")]
        [Keyword(Normalizer = "lowercase")]
        public string LogType { get; set; }

        [PropertyName("LogDisplayName")]
        [Keyword(Normalizer = "lowercase")]
        public string LogDisplayName { get; set; }

        [Number(NumberType.Long, Name = "MaximumKilobytes")]
        public long MaximumKilobytes { get; set; }

        [Number(NumberType.Integer, Name = "MinimumRetentionDays")]
        public int MinimumRetentionDays { get; set; }

        [Number(NumberType.Integer, Name = "TotalCount")]
        public int TotalCount { get; set; }

        [Number(NumberType.Integer, Name = "ErrorCount")]
        public int ErrorCount { get; set; }

        [Number(NumberType.Integer, Name = "WarningCount")]
        public int WarningCount { get; set; }

        [Number(NumberType.Integer, Name = "InformationCount")]
        public int InformationCount { get; set; }

        [Number(NumberType.Integer, Name = "SuccessAuditCount")]
        public int SuccessAuditCount { get; set; }

        [Number(NumberType.Integer, Name = "FailureAuditCount")]
        public int FailureAuditCount { get; set; }
    }
}
