/*
 * Defines the contract every schedule kind implements: validation, whether it may fire now,
 * expiry, a readable description and the first start time. Misfire handling defaults to
 * FireAndProceed. Subclasses build description strings from capitalized fragments and pass them
 * through the shared FixCapitalized helper.
 */
using System;
using CYRORIO.Utils.Schedule.Enums;

namespace CYRORIO.Utils.Schedule
{
    public abstract class ScheduleBase
    {
        public ScheduleMisfireHandling MisfireHandling { get; set; } = ScheduleMisfireHandling.FireAndProceed;

        public abstract bool IsValid(bool throwException = false);

        public abstract bool CanWork();

        public abstract bool IsExpired();

        public abstract string GetDescription();

        public abstract DateTime? GetDateTimeStart();

        /// <summary>
        /// Lowercases a fixed set of capitalized words, then uppercases only the first character,
        /// so "Daily, At 08:00 AM" becomes "Daily, at 08:00 AM". Null, empty or whitespace input is
        /// returned unchanged, which also keeps value[0] from running on an empty string.
        /// </summary>
        protected static string FixCapitalized(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            value = value
                    .Replace(" At ", " at ")
                    .Replace(" On ", " on ")
                    .Replace(" Of  ", " of ")
                    .Replace(" Day ", " day ")
                    .Replace("Starting", "starting")
                    .Replace("Daily", "daily")
                    .Replace("Weekly", "weekly")
                    .Replace("Monthly", "monthly")
                    .Replace("Between", "between")
                    .Replace("Every", "every")
                    .Replace("From", "from")
                    .Replace("Seconds", "seconds")
                    .Replace("Minutes", "minutes")
                    .Replace("Hours", "hours")
                    .Replace("Days", "days")
                    .Replace("Months", "months")
                    .Replace("Only", "only")
                    .Replace("Never", "never")
                ;

            return char.ToUpper(value[0]) + value.Substring(1);
        }
    }
}
