/*
 * Misfire policies; ExecuteNow and DoNothing are aliases that share the values of FireAndProceed
 * and WaitTilNextTask.
 */
namespace CYRORIO.Utils.Schedule.Enums
{
    public enum ScheduleMisfireHandling
    {
        IgnoreMisfires = 1,
        FireAndProceed = 2,
        WaitTilNextTask = 3,
        ExecuteNow = FireAndProceed,
        DoNothing = WaitTilNextTask,
    }
}
