/*
 * Schedule kinds; ScheduleHelper maps each non-None value to a schedule data class.
 */
namespace CYRORIO.Control.Models.Enums
{
	public enum ScheduleType
	{
		None = 0,

		OneTime = 1,
		DailyOneTime = 2,
		DailyEveryTime = 3,
		WeeklyOneTime = 4,
		WeeklyEveryTime = 5,
		MonthlyOneTime = 6
	}
}
