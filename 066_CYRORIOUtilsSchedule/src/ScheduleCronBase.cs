/*
 * Adds a date range and a daily start time to schedules expressed as seven-field cron strings,
 * which subclasses supply through GetCronExpression. CanWork combines IsValid, the local time of
 * day and IsExpired. GetDescription turns the cron string into text with CronExpressionDescriptor.
 * GetDateTimeStart joins the date of DateStart with TimeStart.
 */
using System;

namespace CYRORIO.Utils.Schedule
{
    public abstract class ScheduleCronBase : ScheduleBase
    {
        public TimeSpan TimeStart { get; set; }
        public DateTime DateStart { get; set; }
        public DateTime? DateEnd { get; set; }

        public override bool IsValid(bool throwException = false)
        {
            // TimeStart may be exactly 24 hours; only values above that fail.
            if (TimeStart.TotalHours > 24)
            {
                if (throwException)
                {
                    throw new Exception("TimeStart must be less than or equal to 24 hours");
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public override bool CanWork()
        {
            if (!IsValid())
            {
                return false;
            }

            // Before TimeStart on any day, the schedule cannot work, whatever the date range.
            if (TimeStart > DateTime.Now.TimeOfDay)
            {
                return false;
            }

            // FireAndProceed returns true here without consulting IsExpired; every other policy
            // also requires that DateEnd has not passed.
            if (MisfireHandling == CYRORIO.Utils.Schedule.Enums.ScheduleMisfireHandling.FireAndProceed)
            {
                return true;
            }

            return !IsExpired();
        }

        public override bool IsExpired()
        {
            if (DateEnd != null)
            {
                // Compares whole days, so the schedule stays unexpired through all of DateEnd's
                // day and expires from the next day.
                if ((DateTime.Today).Date > ((DateTime)DateEnd).Date)
                {
                    return true;
                }
            }

            return false;
        }

        public abstract string GetCronExpression();

        public override string GetDescription()
        {
            try
            {
                string description = string.Format("From {0:MMMM dd, yyyy}", DateStart);
                if (DateEnd != null)
                {
                    description += string.Format(" to {0:MMMM dd, yyyy}", DateEnd);
                }
                // Adding TimeStart to DateTime.MinValue lets the hh:mm tt format print it as a
                // 12-hour clock time, so 13:30 prints as 01:30 PM.
                description += string.Format(", from {0:hh:mm tt}", DateTime.MinValue.Add(TimeStart));
                description += ", " + CronExpressionDescriptor.ExpressionDescriptor.GetDescription(GetCronExpression());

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

            var start = DateStart.Date.Add(TimeStart);

            if (DateEnd != null)
            {
                // Returns null when DateEnd's day falls before the computed start day.
                if (DateEnd.Value.Date < start.Date)
                {
                    return null;
                }
            }

            return start;
        }
    }
}
