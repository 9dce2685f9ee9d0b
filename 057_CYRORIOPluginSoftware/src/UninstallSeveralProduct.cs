/*
 * Handles the UninstallSeveralProducts command. It splits a list of identifying numbers and an
 * optional parallel list of display names, then uninstalls each product in turn through the
 * software inventory. The individual outcomes are folded into one result, which is reported on the
 * async result channel as success or failure and also returned.
 */
using CYRORIO.DataProvider;
using CYRORIO.DataProvider.Services.AsyncCall;
using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugin.Software.WinGet;
using CYRORIO.Plugins.Shared.Software;
using System.Threading;
using System.Threading.Tasks;
using static CYRORIO.Plugin.Software.WinGet.SoftwareWinGet;

namespace CYRORIO.Plugin.Software;

public class UninstallSeveralProduct : IPluginCommandHandler
{
    private readonly ISoftwareInventory softwareInventory;
    private readonly IAsyncResultChannel asyncResultChannel;

    public UninstallSeveralProduct(ISoftwareInventory softwareInventory, IAsyncResultChannel asyncResultChannel)
    {
        this.softwareInventory = softwareInventory;
        this.asyncResultChannel = asyncResultChannel;
    }

    [PluginCommand(name: "UninstallSeveralProducts", Description = "Uninstall several products", Affect = SideEffect.Write, ConcurrencyGroup = "Install-Uninstall Mutual Exclusive Group", AsyncCallStrategy = typeof(TrackAsyncOperationStatusAndPublishAsyncOperationResultWhenCompleted))]
    public async Task<UninstallProductResult> Execute([ID("IDENTIFYINGNUMBER")] string identifyingNumbers, IProgress<string> progress, CancellationToken cancellationToken, [ID("PRODUCTDISPLAYNAME")] string productDisplayNames = null, [ID("TIMEOUT")] int timeout = 60 * 20)
    {
        ClearCache();
        // The combined result starts as a success with no reboot and an empty message. The loop
        // only clears the success flag or sets the reboot flag, so one failed product makes the
        // whole call fail.
        var result = new UninstallProductResult();
        result.ErrorMessage = string.Empty;
        result.IsRebootRequired = false;
        result.IsCompletedSuccessfully = true;
        // Entries may be separated by CR, LF or semicolons, and empty pieces are dropped, so
        // "A;B\r\nC" yields three identifiers.
        var identifyingNumbersSplit = identifyingNumbers.Split(['\r', '\n', ';'], StringSplitOptions.RemoveEmptyEntries);
        string[] productDisplayNamesSplit = null;    
        if (productDisplayNames is not null)
        {
            productDisplayNamesSplit = productDisplayNames.Split(['\r', '\n', ';'], StringSplitOptions.RemoveEmptyEntries);
        }

        for (int i = 0; i < identifyingNumbersSplit.Length; i++)
        {
            string identifyingNumber = identifyingNumbersSplit[i].Trim();
            if (string.IsNullOrEmpty(identifyingNumber))
            {
                continue;
            }

            string productDisplayName = string.Empty;
            // Names pair with identifiers by position, and a product without a matching name gets
            // an empty display name. Whitespace-only identifiers skipped above still use up their
            // index, so pairing follows the split order.
            if (productDisplayNamesSplit is not null && productDisplayNamesSplit.Length > i)
            {
                productDisplayName = productDisplayNamesSplit[i].Trim();
            }

            // Products are removed one after another, each with its own full timeout.
            var uninstallResult = await softwareInventory.UninstallProductAsync(identifyingNumber, productDisplayName, progress, TimeSpan.FromSeconds(timeout), cancellationToken);

            // A null result counts as a failure and adds nothing to the combined message.
            if (uninstallResult is null)
            {
                result.IsCompletedSuccessfully = false;
                continue;
            }

            if (!uninstallResult.IsCompletedSuccessfully)
            {
                result.IsCompletedSuccessfully = false;
            }

            if (uninstallResult.IsRebootRequired)
            {
                result.IsRebootRequired = true;
            }

            // Messages are joined with line breaks, so "x" then "y" gives "x", a newline, then
            // "y". A separator is added only once the text is non-empty.
            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                result.ErrorMessage += Environment.NewLine;
            }
            result.ErrorMessage += uninstallResult.ErrorMessage;
        }

        if (result.IsCompletedSuccessfully)
        {
            asyncResultChannel.SendSuccessMessage(result.ErrorMessage);
        }
        else
        {
            asyncResultChannel.SendFailureMessage(result.ErrorMessage);
        }

        return result;
    }
}
