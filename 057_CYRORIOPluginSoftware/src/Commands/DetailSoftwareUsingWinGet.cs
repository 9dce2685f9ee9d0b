/*
 * Runs a WinGet detail lookup as a plugin command. The command data, progress reporter, timeout
 * and cancellation token go to the injected software inventory, and the outcome message is sent on
 * the async result channel as either a success or a failure. Only the detail collection from the
 * result is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using CYRORIO.DataProvider;
using CYRORIO.DataProvider.Services.AsyncCall;
using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Software.WinGet;
using CYRORIO.Plugins.Shared.Software;

namespace CYRORIO.Plugin.Software.Commands
{
    public class DetailSoftwareUsingWinGet : IPluginCommandHandler
    {
        private ISoftwareInventory softwareInventory;
        private IAsyncResultChannel asyncResultChannel;

        public DetailSoftwareUsingWinGet(ISoftwareInventory softwareInventory, IAsyncResultChannel asyncResultChannel) {
            this.softwareInventory = softwareInventory;
            this.asyncResultChannel = asyncResultChannel;
        }

        /// <summary>
        /// Marked as a read-only side effect, and shares its concurrency group name with the search
        /// command.
        /// </summary>
        [PluginCommand("DetailSoftwareUsingWinget", Description = "Detail software using Winget", Affect = SideEffect.Read, ConcurrencyGroup = "Search Mutual Exclusive Group", AsyncCallStrategy = typeof(TrackAsyncOperationStatusAndPublishAsyncOperationResultWhenCompleted))]
        public async Task<IReadOnlyCollection<SoftwareWinGetDetailInfo>> Execute([ID("COMMANDDATA")] string commandData, IProgress<string> progress, CancellationToken cancellationToken, [ID("TIMEOUT")] int timeout = 60 * 60) {
            // The timeout is given in seconds, so the default of 60 * 60 becomes a one-hour
            // TimeSpan. If this call throws, neither channel message is sent.
            var detailResult = await this.softwareInventory.DetailSoftwareUsingWingetAsync(commandData, progress, TimeSpan.FromSeconds(timeout), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (detailResult.IsCompletedSuccessfully) {
                this.asyncResultChannel.SendSuccessMessage(detailResult.Message);
            }
            else {
                this.asyncResultChannel.SendFailureMessage(detailResult.Message);
            }

            return detailResult.DetailResult;
        }
    }
}
