/*
 * Describes a schedule that repeats every TimeInterval seconds, minutes or hours inside a daily
 * window from TimeStart to an optional TimeEnd. It runs on every DayInterval-th day between
 * DateStart and DateEnd. IsValid bounds each field for its unit, and CanWork checks the window
 * against the current time of day. GetCronExpression encodes the window and the step into a
 * seven-field cron string. GetDescription builds its own text instead of using the cron
 * descriptor.
 */
using System;
using CYRORIO.Utils.Schedule.Enums;

namespace CYRORIO.Utils.Schedule
{
    public class ScheduleDailyEveryTimeData : ScheduleCronBase
    {
        public int DayInterval { get; set; }
        public int TimeInterval { get; set; }
        public ScheduleTimeUnit TimeUnit { get; set; }
        /// <summary>
        /// When TimeEnd is null, the window runs to hour 23 in the cron string, and the description
        /// reads "starting at" instead of "between".
        /// </summary>
        public TimeSpan? TimeEnd { get; set; }

        public override bool IsValid(bool throwException = false)
        {
            // The base check on TimeStart runs first and, with throwException, throws before any
            // field below is checked.
            if (!base.IsValid(throwException))
            {
                return false;
            }

            if (DayInterval <= 0)
            {
                if (throwException)
                {
                    throw new Exception("DayInterval must be greater than or equal to 0");
                }
                else
                {
                    return false;
                }
            }

            if (TimeInterval <= 0)
            {
                if (throwException)
                {
                    throw new Exception("TimeInterval must be greater than 0");
                }
                else
                {
                    return false;
                }
            }

            // Each unit caps the interval below one step of the next larger unit: under 24 hours,
            // under 60 minutes or under 60 seconds.
            if (TimeInterval >= 24 && TimeUnit == ScheduleTimeUnit.Hours)
            {
                if (throwException)
                {
                    throw new Exception("TimeInterval must be less than 24");
                }
                else
                {
                    return false;
                }
            }

            if (TimeInterval >= 60 && TimeUnit == ScheduleTimeUnit.Minutes)
            {
                if (throwException)
                {
                    throw new Exception("TimeInterval must be less than 60");
                }
                else
                {
                    return false;
                }
            }

            if (TimeInterval >= 60 && TimeUnit == ScheduleTimeUnit.Seconds)
            {
                if (throwException)
                {
                    throw new Exception("TimeInterval must be less than 60");
                }
                else
                {
                    return false;
                }
            }

            if (TimeEnd != null)
            {
                // Like TimeStart, TimeEnd may equal exactly 24 hours.
                if (((TimeSpan)TimeEnd).TotalHours > 24)
                {
                    if (throwException)
                    {
                        throw new Exception("TimeEnd must be less than or equal to 24");
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override bool CanWork()
        {
            if (!IsValid(false))
            {
                return false;
            }

            if (TimeStart > DateTime.Now.TimeOfDay)
            {
                return false;
            }

            // Past TimeEnd on the current day, the schedule cannot work; TimeEnd is compared here
            // with full precision, unlike in the cron string.
            if (TimeEnd != null)
            {
                if (TimeEnd < DateTime.Now.TimeOfDay)
                {
                    return false;
                }
            }

            if (MisfireHandling == CYRORIO.Utils.Schedule.Enums.ScheduleMisfireHandling.FireAndProceed)
            {
                return true;
            }

            return !IsExpired();
        }

        public override bool IsExpired()
        {
            if (base.IsExpired())
            {
                return true;
            }

            if (DateEnd != null)
            {
                if ((DateTime.Today).Date > ((DateTime)DateEnd).Date)
                {
                    return true;
                }
            }

            return false;
        }

        public override string GetCronExpression()
        {
            string second, minute, hour;
            if (TimeUnit == ScheduleTimeUnit.Seconds)
            {
                second = string.Format("*/{0}", TimeInterval);
                minute = "*";
                hour = "";
            }
            else if (TimeUnit == ScheduleTimeUnit.Minutes)
            {
                second = "0";
                minute = string.Format("*/{0}", TimeInterval);
                hour = "";
            }
            else if (TimeUnit == ScheduleTimeUnit.Hours)
            {
                second = "0";
                minute = "0";
                // Holds only the /step suffix, which is appended after the hour range, as in
                // 6-23/3.
                hour = string.Format("/{0}", TimeInterval);
            }
            else
            {
                throw new Exception("Unknown time unit");
            }

            return string.Format("{0} {1} {2}-{3}{4} */{5} * ? *",
                second,
                minute,
                TimeStart.Hours,
                TimeEnd == null ? 23 : ((TimeSpan)TimeEnd).Hours,
                hour,
                DayInterval
            );
        }

        public override string GetDescription()
        {
            try
            {
                string description = string.Format("From {0:MMMM dd, yyyy}", DateStart);
                if (DateEnd != null)
                {
                    description += string.Format(" to {0:MMMM dd, yyyy}", DateEnd);
                }
                if (TimeEnd == null)
                {
                    description += string.Format(", starting at {0:hh:mm tt}", DateTime.MinValue.Add(TimeStart));
                }
                else
                {
                    description += string.Format(", between {0:hh:mm tt} and {1:hh:mm tt}", DateTime.MinValue.Add(TimeStart), DateTime.MinValue.Add((TimeSpan)TimeEnd));
                }
                // TimeUnit prints as its enum name, such as Minutes, which FixCapitalized later
                // lowercases; DayInterval 1 reads as daily, and any other value as every N days.
                description += string.Format(", every {0} {1}, {2}", TimeInterval, TimeUnit, DayInterval == 1 ? "daily" : string.Format("every {0} days", DayInterval));

                if (MisfireHandling == CYRORIO.Utils.Schedule.Enums.ScheduleMisfireHandling.IgnoreMisfires)
                {
                    description += ", ignore misfires";
                }
                else if (MisfireHandling == CYRORIO.Utils.Schedule.Enums.ScheduleMisfireHandling.FireAndProceed)
                {
                    description += ", fire misfires";
                }

                return FixCapitalized(description);
            }
            catch (Exception ex)
            {
                return "ERROR: " + ex.Message;
            }
        }

        public override DateTime? GetDateTimeStart()
        {
            if (!IsValid())
            {
                return null;
            }

            // The start is DateStart's date plus TimeStart, as in the base class; it is null when
            // the schedule is invalid or when DateEnd's day lies before it.
            var start = DateStart.Date.Add(TimeStart);

            if (DateEnd != null)
            {
                if (TimeEnd != null)
                {
                    // Compares DateEnd's day at TimeStart with the start; since both carry
                    // TimeStart, this amounts to comparing the two dates.
                    var end = DateEnd.Value.Date.Add(TimeStart);

                    if (end < start)
                    {
                        return null;
                    }
                }
            }

            if (DateEnd != null)
            {
                if (DateEnd.Value.Date < start.Date)
                {
                    return null;
                }
            }

            return start;
        }
    }
}
