/*
 * Describes a schedule that fires once a day at TimeStart on every DayInterval-th day, from
 * DateStart to an optional DateEnd. It reuses CanWork and GetDateTimeStart from the cron base.
 * IsValid adds a positive-DayInterval rule to the base TimeStart check, and GetDescription writes
 * its own text instead of describing the cron string.
 */
using System;

namespace CYRORIO.Utils.Schedule
{
    public class ScheduleDailyOneTimeData : ScheduleCronBase
    {
        public int DayInterval { get; set; }

        public override bool IsValid(bool throwException = false)
        {
            if (!base.IsValid(throwException))
            {
                return false;
            }

            if (DayInterval <= 0)
            {
                if (throwException)
                {
                    throw new Exception("DayInterval must be greater than 0");
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public override bool IsExpired()
        {
            if (base.IsExpired())
            {
                return true;
            }

            return false;
        }

        public override string GetCronExpression()
        {
            return string.Format("0 {0} {1} */{2} * ? *",
                TimeStart.Minutes,
                TimeStart.Hours,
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
                    description += string.Format(" To {0:MMMM dd, yyyy}", DateEnd);
                }
                // The hh:mm tt pattern prints TimeStart on a 12-hour clock, so 07:45 prints as
                // 07:45 AM.
                description += string.Format(", at {0:hh:mm tt}, daily", DateTime.MinValue.Add(TimeStart));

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
    }
}
