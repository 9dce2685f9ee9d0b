/*
 * Runs a WinGet search as a plugin command. The injected software inventory receives the command
 * data along with the progress reporter, timeout and cancellation token. The outcome message goes
 * to the async result channel as a success or a failure, and only the search collection is
 * returned.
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
    public class SearchSoftwareUsingWinGet : IPluginCommandHandler
    {
        private ISoftwareInventory softwareInventory;
        private IAsyncResultChannel asyncResultChannel;

        public SearchSoftwareUsingWinGet(ISoftwareInventory softwareInventory, IAsyncResultChannel asyncResultChannel) {
            this.softwareInventory = softwareInventory;
            this.asyncResultChannel = asyncResultChannel;
        }

        /// <summary>
        /// Read-only, and shares its concurrency group name with the detail command.
        /// </summary>
        [PluginCommand("SearchSoftwareUsingWinget", Description = "Search software using Winget", Affect = SideEffect.Read, ConcurrencyGroup = "Search Mutual Exclusive Group", AsyncCallStrategy = typeof(TrackAsyncOperationStatusAndPublishAsyncOperationResultWhenCompleted))]
        public async Task<IReadOnlyCollection<SoftwareWinGetSearchInfo>> Execute([ID("COMMANDDATA")] string commandData, IProgress<string> progress, CancellationToken cancellationToken, [ID("TIMEOUT")] int timeout =  60 * 60) {
            // The timeout is given in seconds and is one hour by default. ConfigureAwait(false)
            // lets the rest of the method continue without returning to the captured context.
            var searchResult = await this.softwareInventory.SearchSoftwareUsingWingetAsync(commandData, progress, TimeSpan.FromSeconds(timeout), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (searchResult.IsCompletedSuccessfully) {
                this.asyncResultChannel.SendSuccessMessage(searchResult.Message);
            }
            else {
                this.asyncResultChannel.SendFailureMessage(searchResult.Message);
            }

            // If the await above throws, this line and both channel messages are skipped.
            return searchResult.SearchResult;
        }
    }
}
