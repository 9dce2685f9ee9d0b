/*
 * Holds schedule settings: Daily starts true, and every time and date field is nullable.
 */
using System;
using System.Runtime.CompilerServices;

namespace CYRORIO.Plugins.Models.Policy.Common
{
    public class Schedule
    {
        public bool Daily { get; set; } = true;

        /// <summary>
        /// Starts as seven entries that each hold the default DayOfWeek value, Sunday, not as an
        /// empty array.
        /// </summary>
        public DayOfWeek[] DayOfWeeks { get; set; } = new DayOfWeek[7];

        public DateTime? OccursAt { get; set; }

        public TimeSpan? OccursEvery { get; set; }

        public DateTime? OccursFrom { get; set; }

        public DateTime? OccursTo { get; set; }

        public DateTime? StartFrom { get; set; }

        public string TotalInfo { get; set; }

    }
}
