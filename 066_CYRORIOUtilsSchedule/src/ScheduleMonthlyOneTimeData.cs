/*
 * Describes a schedule that fires once a month, on day Day at TimeStart. IsValid limits Day to 1
 * through 31, and GetCronExpression puts Day in the day-of-month field. GetDateTimeStart moves
 * DateStart forward to the first month date that matches Day, then applies TimeStart and the
 * DateEnd limit.
 */
using System;

namespace CYRORIO.Utils.Schedule
{
    public class ScheduleMonthlyOneTimeData : ScheduleCronBase
    {
        public int Day { get; set; }

        public override bool IsValid(bool throwException = false)
        {
            if (!base.IsValid(throwException))
            {
                return false;
            }

            // Day 31 passes here even though shorter months lack it; GetDateTimeStart handles this
            // by skipping such months.
            if (Day <= 0 || Day > 31)
            {
                if (throwException)
                {
                    throw new Exception("Day must be greater than 0 and less than or equal to 31");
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
            // Day 15 at 10:05 gives "0 5 10 15 * ? *".
            return string.Format("0 {0} {1} {2} * ? *",
                TimeStart.Minutes,
                TimeStart.Hours,
                Day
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
                description += ", " + CronExpressionDescriptor.ExpressionDescriptor.GetDescription(GetCronExpression());
                description += ", monthly";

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

            // start keeps DateStart's time of day until the end, where only its date is combined
            // with TimeStart.
            var start = DateStart;

            // A start date before Day moves forward to Day in the same month, or in the next month that has Day.
            if (start.Day < Day)
            {
                // A month shorter than Day is skipped, as the cron expression never fires in it.
                var month = new DateTime(start.Year, start.Month, 1);
                while (DateTime.DaysInMonth(month.Year, month.Month) < Day)
                {
                    month = month.AddMonths(1);
                }
                // After this line, start.Day equals Day, so the next branch is skipped. A start on
                // day 20 of a 30-day month with Day 31 advances to day 31 of the next 31-day
                // month.
                start = new DateTime(month.Year, month.Month, Day);
            }

            // A start past Day moves to Day of the next month, so day 20 with Day 5 becomes day 5
            // of the next month; AddMonths clamps to the last day when that month is shorter.
            if (start.Day > Day)
            {
                start = new DateTime(start.Year, start.Month, Day).AddMonths(1);
            }

            if (DateEnd != null)
            {
                if (((DateTime)DateEnd).Date < start.Date)
                {
                    return null;
                }
            }

            return start.Date.Add(TimeStart);
        }
    }
}
