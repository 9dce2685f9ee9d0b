/*
 * Describes a single run at DateTimeStart, with no cron string. IsValid always passes, so CanWork
 * depends only on the misfire policy and on IsExpired, and GetDateTimeStart returns DateTimeStart
 * as set.
 */
using System;

namespace CYRORIO.Utils.Schedule
{
    public class ScheduleOneTimeData : ScheduleBase
    {
        public DateTime DateTimeStart { get; set; }

        public override bool IsValid(bool throwException = false)
        {
            return true;
        }

        public override bool CanWork()
        {
            if (!IsValid())
            {
                return false;
            }

            // FireAndProceed returns true even long after DateTimeStart; other policies allow a
            // run only until one minute after it.
            if (MisfireHandling == CYRORIO.Utils.Schedule.Enums.ScheduleMisfireHandling.FireAndProceed)
            {
                return true;
            }

            return !IsExpired();
        }

        public override bool IsExpired()
        {
            // Allows a one-minute grace period, so a run set for 10:00 counts as expired only
            // after 10:01.
            if (DateTime.Now > DateTimeStart.AddMinutes(1))
            {
                return true;
            }

            return false;
        }

        public override string GetDescription()
        {
            // The same DateTimeStart fills both placeholders, giving its date and its 12-hour
            // time.
            string description = string.Format("{0:MMMM dd, yyyy}, at {1:hh:mm tt}", DateTimeStart, DateTimeStart);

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

        public override DateTime? GetDateTimeStart()
        {
            if (!IsValid())
            {
                return null;
            }

            return DateTimeStart;
        }
    }
}
