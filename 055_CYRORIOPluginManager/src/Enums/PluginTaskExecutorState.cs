/*
 * Lists the lifecycle states of an executor, with explicit numbers from zero to four.
 */
namespace CYRORIO.Plugin.Manager.Enums
{
    public enum PluginTaskExecutorState
    {
        Starting = 0,
        Running = 1,
        Stopping = 2,
        Stopped = 3,
        Completed = 4,
    }
}
