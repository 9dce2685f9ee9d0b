/*
 * Runs a WinGet software update as a plugin command through the injected software inventory, which
 * receives the command data, progress, timeout and cancellation token. The resulting message is
 * sent on the async result channel as a success or a failure before the whole result is returned.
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
    public class InstallUpdateUsingWinget : IPluginCommandHandler
    {
        private ISoftwareInventory softwareInventory;
        private IAsyncResultChannel asyncResultChannel;

        public InstallUpdateUsingWinget(ISoftwareInventory softwareInventory, IAsyncResultChannel asyncResultChannel) {
            this.softwareInventory = softwareInventory;
            this.asyncResultChannel = asyncResultChannel;
        }

        /// <summary>
        /// Registered under the command name UpdateSoftwareUsingWinget rather than the class name,
        /// and shares the install command's concurrency group name.
        /// </summary>
        [PluginCommand("UpdateSoftwareUsingWinget", Description = "Install software update using Winget", Affect = SideEffect.SystemChange, ConcurrencyGroup = "Install-Uninstall Mutual Exclusive Group", AsyncCallStrategy = typeof(TrackAsyncOperationStatusAndPublishAsyncOperationResultWhenCompleted))]
        public async Task<WingetProductResult> Execute([ID("COMMANDDATA")] string commandData, IProgress<string> progress, CancellationToken cancellationToken, [ID("TIMEOUT")] int timeout = 60*60 ) {
            // With the default timeout of 60*60 seconds, TimeSpan.FromSeconds yields one hour. If
            // this call throws, no channel message is sent.
            var upgradeResult = await this.softwareInventory.UpdateSoftwareUsingWingetAsync(commandData, progress, TimeSpan.FromSeconds(timeout),cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (upgradeResult.IsCompletedSuccessfully) {
                this.asyncResultChannel.SendSuccessMessage(upgradeResult.Message);
            }
            else {
                this.asyncResultChannel.SendFailureMessage(upgradeResult.Message);
            }

            // The caller gets the same object whose Message has already gone out on the channel.
            return upgradeResult;
        }
    }
}
