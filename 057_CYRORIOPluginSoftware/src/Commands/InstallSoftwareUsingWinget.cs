/*
 * Runs a WinGet install as a plugin command by passing the command data, progress, timeout and
 * cancellation token to the injected software inventory. The returned message is then sent on the
 * async result channel as a success or a failure, and the full result is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using CYRORIO.DataProvider;
using CYRORIO.DataProvider.Services.AsyncCall;
using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugins.Shared.Software;

namespace CYRORIO.Plugin.Software.Commands
{
    public class InstallSoftwareUsingWinget : IPluginCommandHandler
    {
        private ISoftwareInventory softwareInventory;
        private IAsyncResultChannel asyncResultChannel;

        public InstallSoftwareUsingWinget(ISoftwareInventory softwareInventory, IAsyncResultChannel asyncResultChannel) {
            this.softwareInventory = softwareInventory;
            this.asyncResultChannel = asyncResultChannel;
        }

        /// <summary>
        /// Marked as a system change, and uses the same concurrency group name as the update
        /// command.
        /// </summary>
        [PluginCommand("InstallSoftwareUsingWinget", Description = "Install software using Winget", Affect = SideEffect.SystemChange, ConcurrencyGroup = "Install-Uninstall Mutual Exclusive Group", AsyncCallStrategy = typeof(TrackAsyncOperationStatusAndPublishAsyncOperationResultWhenCompleted))]
        public async Task<WingetProductResult> Execute([ID("COMMANDDATA")] string commandData, IProgress<string> progress, CancellationToken cancellationToken, [ID("TIMEOUT")] int timeout = 60 * 60) {
            // The timeout arrives in seconds and defaults to one hour. An exception here skips
            // both channel messages.
            var installResult = await this.softwareInventory.InstallSoftwareUsingWingetAsync(commandData, progress, TimeSpan.FromSeconds(timeout), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (installResult.IsCompletedSuccessfully) {
                this.asyncResultChannel.SendSuccessMessage(installResult.Message);
            }
            else {
                this.asyncResultChannel.SendFailureMessage(installResult.Message);
            }

            // Unlike the detail and search commands, this returns the whole result object,
            // including its message.
            return installResult;
        }
    }
}
