using CYRORIO.Agent.Models.Commands.Enums;
using CYRORIO.Agent.Services.Settings;

namespace CYRORIO.Agent.Commands
{
    public static class CommandForceGroupTask
    {
        /// <summary>Reloads the group tasks and runs the given one now.</summary>
        public static void Execute(IUpdateSettingsService updateSettingsService, Guid groupTaskGuid) =>
            Task.Run(() => updateSettingsService.TryUpdateSettingsAsync(SettingsType.GroupTaskSettings, groupTaskGuid)).Wait();
    }
}
