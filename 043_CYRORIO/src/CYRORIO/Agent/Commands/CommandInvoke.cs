using CYRORIO.Plugin.Manager.Models;
using CYRORIO.Plugin.Manager.Services;

namespace CYRORIO.Agent.Commands;

public static class CommandInvoke
{
    /// <summary>
    /// Blocks on the plugin call through Result until it ends, so the caller's thread waits for the
    /// whole command.
    /// </summary>
    public static InvokeCommandResult Execute(IPluginTaskService pluginTaskService, string commandName, string[] arguments)
    {
        var data = new InvokeCommandData(null, commandName, arguments);
        var result = pluginTaskService.InvokeCommandAsync(data);
        return result.Result;
    }
}
