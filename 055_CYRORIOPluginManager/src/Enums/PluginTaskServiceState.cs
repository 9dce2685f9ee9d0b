/*
 * Lists the lifecycle states of a service, with explicit numbers, so Stopping (7) comes after
 * Stopped (6) numerically.
 */
namespace CYRORIO.Plugin.Manager.Enums
{
    public enum PluginTaskServiceState
    {
        None = 0,
        Loading = 1,
        Loaded = 2,
        Starting = 3,
        Running = 4,
        Pause = 5,
        Stopped = 6,
        Stopping = 7
    }
}
