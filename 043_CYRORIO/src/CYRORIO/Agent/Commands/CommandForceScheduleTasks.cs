using CYRORIO.Plugin.Manager.Services;

namespace CYRORIO.Agent.Commands
{
    public static class CommandForceScheduleTasks
    {
        /// <summary>Runs the scheduled tasks of one plugin now, or of all plugins when no name is given.</summary>
        public static void Execute(IPluginTaskService pluginTaskService, string pluginName)
        {
            if (string.IsNullOrWhiteSpace(pluginName))
                pluginTaskService.ForceAll();
            else
                pluginTaskService.Force(pluginName);
        }
    }
}
