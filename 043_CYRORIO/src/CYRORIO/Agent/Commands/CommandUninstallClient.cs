using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Common.Helpers;

namespace CYRORIO.Agent.Commands;

/// <summary>
///     The client uninstaller command executor.
/// </summary>
public static class CommandUninstallClient
{
    /// <summary>
    ///     The command executor.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    public static void Execute(ILogger logger)
    {
        // All uninstall work and its logging happen inside AppHelper.Uninstall.
        AppHelper.Uninstall(logger);
    }
}
