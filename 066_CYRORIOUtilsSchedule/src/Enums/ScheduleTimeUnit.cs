/*
 * Chooses which cron field carries the repeat step for interval schedules.
 */
namespace CYRORIO.Utils.Schedule.Enums
{
    public enum ScheduleTimeUnit
    {
        Seconds = 0,
        Minutes = 1,
        Hours = 2,
    }
}
