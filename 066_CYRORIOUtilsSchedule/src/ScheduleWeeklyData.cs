using System;
using System.Linq;

namespace CYRORIO.Utils.Schedule
{
    /// <summary>
    /// Fires at TimeStart on each of the given days of the week.
    /// </summary>
    public class ScheduleWeeklyOneTimeData : ScheduleCronBase
    {
        public DayOfWeek[] DaysOfWeek { get; set; }

        public override bool IsValid(bool throwException = false)
        {
            return base.IsValid(throwException) && CheckDays(DaysOfWeek, throwException);
        }

        public override string GetCronExpression()
        {
            return string.Format("0 {0} {1} ? * {2} *", TimeStart.Minutes, TimeStart.Hours, CronDays(DaysOfWeek));
        }

        internal static bool CheckDays(DayOfWeek[] days, bool throwException)
        {
            if (days == null || days.Length == 0)
            {
                if (throwException)
                {
                    throw new Exception("DaysOfWeek must hold at least one day");
                }
                return false;
            }

            return true;
        }

        /// <summary>Day names as Quartz reads them, for example "MON,WED".</summary>
        internal static string CronDays(DayOfWeek[] days)
        {
            return string.Join(",", days.Distinct().OrderBy(d => d).Select(d => d.ToString().Substring(0, 3).ToUpperInvariant()));
        }
    }

    /// <summary>
    /// Fires every TimeInterval units within the hour window, like the daily kind, but only on the
    /// given days of the week.
    /// </summary>
    public class ScheduleWeeklyEveryTimeData : ScheduleDailyEveryTimeData
    {
        public ScheduleWeeklyEveryTimeData()
        {
            DayInterval = 1;
        }

        public DayOfWeek[] DaysOfWeek { get; set; }

        public override bool IsValid(bool throwException = false)
        {
            return base.IsValid(throwException) && ScheduleWeeklyOneTimeData.CheckDays(DaysOfWeek, throwException);
        }

        public override string GetCronExpression()
        {
            // The daily expression with its day-of-month step replaced by the days of the week.
            var fields = base.GetCronExpression().Split(' ');
            fields[3] = "?";
            fields[5] = ScheduleWeeklyOneTimeData.CronDays(DaysOfWeek);
            return string.Join(" ", fields);
        }

        public override string GetDescription()
        {
            var description = base.GetDescription();
            return DaysOfWeek == null ? description : description.Replace(", daily", ", weekly on " + string.Join(", ", DaysOfWeek));
        }
    }
}
