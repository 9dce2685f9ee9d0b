using System.Threading;
using System.Threading.Tasks;
using CYRORIO.DataProvider;
using CYRORIO.Plugins.Shared.Software;

namespace CYRORIO.Plugin.Software;

/// <summary>
/// Asks the inventory whether this product can be uninstalled. The display name is optional and is
/// passed on as null when the caller omits it.
/// </summary>
public class CanUninstallProduct : IPluginCommandHandler
{
    private readonly ISoftwareInventory _liveInventory;

    public CanUninstallProduct(ISoftwareInventory softwareInventory) => _liveInventory = softwareInventory;

    [PluginCommand("CanUninstallProduct", Description = "TODO: Description", Affect = SideEffect.Internal)]
    public async Task<bool> Execute([ID("IDENTIFYINGNUMBER")] string identifyingNumber,
        CancellationToken cancellationToken,
        [ID("PRODUCTDISPLAYNAME")] string? productDisplayName = null) =>
        await _liveInventory.CanUninstallProductAsync(identifyingNumber, productDisplayName, cancellationToken);
}
