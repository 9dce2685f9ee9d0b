using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Settings.Services;

namespace CYRORIO.Agent.Commands;

/// <summary>
///     The debug mode command executor.
/// </summary>
public static class CommandSetDebugMode
{
    /// <summary>
    ///     The command executor.
    /// </summary>
    /// <param name="value">The debug mode option state.</param>
    public static void Execute(bool value)
    {
        // Turning debug off restores the default level instead of the level that was set before.
        var logLevel = value ? Serilog.Events.LogEventLevel.Debug : LogConfigurationHelper.LogMinimumLevelDefault;

        // No change means nothing is synced or saved.
        if (logLevel == LogConfigurationHelper.LogMinimumLevelCurrent)
            return;

        LogConfigurationHelper.SetLogMinimumLevel(logLevel);

        LogConfigurationHelper.SyncLogMinimumLevel();

        // Persisted last, only after the new level has been applied.
        DebuggingService.SaveDebugMode(value);
    }
}
