using Newtonsoft.Json;
using CYRORIO.Agent.Models.Commands;
using CYRORIO.Agent.Models.Commands.Enums;
using CYRORIO.Agent.Services.Base;
using CYRORIO.Agent.Services.Settings;

namespace CYRORIO.Agent.Commands;

/// <summary>
///     The updated settings apply command executor class.
/// </summary>
public static class CommandUpdateSettings
{
    /// <summary>
    ///     The command executor.
    /// </summary>
    /// <param name="updateSettingsService">The settings "update" worker instance.</param>
    /// <param name="updateAlertSettingsService">The alert settings "update" worker instance.</param>
    /// <param name="updateCommonSettingsService">The common settings "update" worker instance.</param>
    /// <param name="data">The command data.</param>
    public static void Execute(IUpdateSettingsService updateSettingsService,
        IUpdateAlertSettingsService updateAlertSettingsService,
        IUpdateCommonSettingsService updateCommonSettingsService,
        string data)
    {
        // Empty or whitespace data uses default settings; JSON "null" would give a null settings
        // object and fail on the Type check.
        var settings = string.IsNullOrWhiteSpace(data)
            ? new UpdateSettingsData()
            : JsonConvert.DeserializeObject<UpdateSettingsData>(data);

        // Core.

        if (settings.Type == SettingsType.Core || settings.Type == SettingsType.All)
        {
            // Core service settings.
            Task.Run(() => updateSettingsService.Restart()).Wait();

            // Core common settings.
            Task.Run(() => updateCommonSettingsService.Restart()).Wait();
        }

        // Network.

        if (settings.Type == SettingsType.Network || settings.Type == SettingsType.All)
        {
            // Alerting.
            Task.Run(() => updateAlertSettingsService.Restart()).Wait();
        }

        // Plugins.

        if (settings.Type == SettingsType.Plugins)
        {
            // Plugins and Localization match only their own type, never All, so an All update does
            // not touch them.
            Task.Run(() => updateSettingsService.TryUpdateSettingsAsync(SettingsType.Plugins)).Wait();
        }

        // Localization.

        if (settings.Type == SettingsType.Localization)
        {
            // Each step blocks the calling thread until it finishes, so the steps run in the order
            // listed and a step's exception surfaces as an AggregateException from Wait.
            Task.Run(() => updateSettingsService.TryUpdateSettingsAsync(SettingsType.Localization)).Wait();
        }
    }
}
