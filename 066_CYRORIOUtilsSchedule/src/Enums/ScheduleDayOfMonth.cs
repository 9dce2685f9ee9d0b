/*
 * Numbers weekday occurrences within a month; Last selects the cron L form instead of a #n
 * position.
 */
namespace CYRORIO.Utils.Schedule.Enums
{
    public enum ScheduleDayOfMonth
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5,
    }
}
