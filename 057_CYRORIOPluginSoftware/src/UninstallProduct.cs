/*
 * Handles the UninstallProduct plugin command by removing one product through the software
 * inventory and reporting the outcome on the async result channel. Execute clears a cache, then
 * awaits the inventory's uninstall within the given time limit. It sends a success or failure
 * message based on the result, then returns that same result to the caller.
 */
using CYRORIO.DataProvider;
using CYRORIO.DataProvider.Services.AsyncCall;
using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugin.Software.WinGet;
using CYRORIO.Plugins.Shared.Software;
using CYRORIO.Stat.Models;
using System.Threading;
using System.Threading.Tasks;
using static CYRORIO.Plugin.Software.WinGet.SoftwareWinGet;

namespace CYRORIO.Plugin.Software;

public class UninstallProduct : IPluginCommandHandler
{
    private readonly ISoftwareInventory softwareInventory;
    private readonly IAsyncResultChannel asyncResultChannel;

    public UninstallProduct(ISoftwareInventory softwareInventory, IAsyncResultChannel asyncResultChannel)
    {
        this.softwareInventory = softwareInventory;
        this.asyncResultChannel = asyncResultChannel;
    }

    [PluginCommand(name: "UninstallProduct", Description = "Uninstall one product", Affect = SideEffect.Write, ConcurrencyGroup = "Install-Uninstall Mutual Exclusive Group", AsyncCallStrategy = typeof(TrackAsyncOperationStatusAndPublishAsyncOperationResultWhenCompleted))]
    public async Task<UninstallProductResult> Execute([ID("IDENTIFYINGNUMBER")] string identifyingNumber, IProgress<string> progress, CancellationToken cancellationToken, [ID("PRODUCTDISPLAYNAME")] string productDisplayName = null, [ID("TIMEOUT")] int timeout = 60 * 20)
    {
        ClearCache();
        // Timeout is in seconds. The default 60 * 20 gives 1200 seconds, a 20-minute limit passed
        // on as a TimeSpan.
        var result = await softwareInventory.UninstallProductAsync(identifyingNumber, productDisplayName, progress, TimeSpan.FromSeconds(timeout), cancellationToken);

        if (result.IsCompletedSuccessfully)
        {
            // The result's ErrorMessage text is sent even on success.
            asyncResultChannel.SendSuccessMessage(result.ErrorMessage);
        }
        else
        {
            asyncResultChannel.SendFailureMessage(result.ErrorMessage);
        }

        return result;
    }
}
