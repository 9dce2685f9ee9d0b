/*
 * Groups schedules by kind, with one array per non-None ScheduleType value, each holding the same
 * data class that ScheduleHelper produces for that kind.
 */
using CYRORIO.Utils.Schedule;

namespace CYRORIO.Control.Models
{
	public class ScheduleData
	{
		public ScheduleOneTimeData[] OneTime { get; set; }
		public ScheduleDailyOneTimeData[] DailyOneTime { get; set; }
		public ScheduleDailyEveryTimeData[] DailyEveryTime { get; set; }
		public ScheduleWeeklyOneTimeData[] WeeklyOneTime { get; set; }
		public ScheduleWeeklyEveryTimeData[] WeeklyEveryTime { get; set; }
		public ScheduleMonthlyOneTimeData[] MonthlyOneTime { get; set; }
	}
}
