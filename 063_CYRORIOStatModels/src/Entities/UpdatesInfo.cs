/*
 * Summarises update-service findings for a host as one nested object, so its fields are searched
 * with a nested query.
 */
using System;

namespace CYRORIO.Stat.Models.Entities
{
    public class UpdatesInfo
    {
        /// <summary>
        /// A null in the source indexes as false, matching the unset default.
        /// </summary>
        [Nest.Boolean(Name = "UpdateServiceFound", NullValue = false)]
        public bool UpdateServiceFound { get; set; }
        [Nest.PropertyName("Status")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Status { get; set; }
        [Nest.PropertyName("State")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string State { get; set; }
        [Nest.PropertyName("StartMode")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string StartMode { get; set; }
        [Nest.Number(Nest.NumberType.Integer, Name = "AvailableUpdatesCount")]
        public int AvailableUpdatesCount { get; set; }
    }
}
