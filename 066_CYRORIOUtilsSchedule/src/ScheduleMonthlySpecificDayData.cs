/*
 * Describes a schedule that fires at TimeStart on a chosen weekday occurrence each month, such as
 * the second or the last Wednesday. It relies on the cron base for validation, CanWork and
 * GetDateTimeStart. As a result, the start time is DateStart plus TimeStart, without moving to the
 * chosen weekday.
 */
using System;
using CYRORIO.Utils.Schedule.Enums;

namespace CYRORIO.Utils.Schedule
{
    public class ScheduleMonthlySpecificDayData : ScheduleCronBase
    {
        public DayOfWeek DayOfWeek { get; set; }
        public ScheduleDayOfMonth DayOfMonth { get; set; }

        public override string GetCronExpression()
        {
            // Shifts .NET's Sunday-based 0 to 6 numbering into the 1 to 7 range that the cron
            // string uses; the descriptor reads this correctly because _options turns off
            // zero-based weekdays. Wednesday (3) at 09:30 as the Second occurrence gives "0 30 9 ?
            // * 4#2 *", and as Last gives "0 30 9 ? * 4L *".
            var dayOfWeek = (DayOfWeek)((int)DayOfWeek + 1);
            if (DayOfMonth == ScheduleDayOfMonth.Last)
            {
                return string.Format("0 {0} {1} ? * {2}L *",
                    TimeStart.Minutes,
                    TimeStart.Hours,
                    (int)dayOfWeek
                );
            }
            else
            {
                return string.Format("0 {0} {1} ? * {2}#{3} *",
                    TimeStart.Minutes,
                    TimeStart.Hours,
                    (int)dayOfWeek,
                    (int)DayOfMonth
                );
            }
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
                description += ", " + CronExpressionDescriptor.ExpressionDescriptor.GetDescription(GetCronExpression(), _options);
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

        /// <summary>
        /// Shared by every instance and read only by GetDescription.
        /// </summary>
        private static CronExpressionDescriptor.Options _options = new CronExpressionDescriptor.Options
        {
            Locale = "en-us",
            DayOfWeekStartIndexZero = false
        };
    }
}
