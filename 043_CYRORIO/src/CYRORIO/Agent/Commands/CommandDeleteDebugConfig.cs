/*
 * Removes the debugging configuration and then starts the same task that the restart command runs.
 */
using CYRORIO.Agent.Services;
using CYRORIO.Agent.Services.Checkers;
using CYRORIO.Agent.Services.Factory;
using CYRORIO.Agent.Settings.Services;

namespace CYRORIO.Agent.Commands
{
    public static class CommandDeleteDebugConfig
    {
        public static void Execute(ITaskDataFactory taskDataFactory, ICheckHidService checkHidService)
        {
            // The deletion runs first, so the restart task starts after the config has already
            // been removed.
            DebuggingService.DeleteDebugConfig();

            CommandRestart.RunTask(taskDataFactory, checkHidService, 100);
        }
    }
}
