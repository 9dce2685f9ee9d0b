using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.DataProvider;
using CYRORIO.Plugins.Shared.Software;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugin.Software;

public class GetInstalledSoftwareListPerMachine : IPluginCommandHandler
{
    private readonly ISoftwareInventory _liveInventory;

    public GetInstalledSoftwareListPerMachine(ISoftwareInventory softwareInventory) => _liveInventory = softwareInventory;

    [PluginCommand("GetInstalledSoftwareListPerMachine", Description = "TODO: Description")]
    public async Task<IReadOnlyCollection<SoftwareInfo>> Execute(CancellationToken ct)
    {
        // System components and Windows Installer entries are excluded here; the per-user list
        // passes no such filter.
        var installSoftwareList = await _liveInventory.GetInstalledSoftwareListPerMachine(ExcludeProducts.SystemComponents | ExcludeProducts.WindowsInstaller,
            ct);
        // Stable sort by name, so equal names keep the inventory's order.
        return installSoftwareList.OrderBy(s => s.Name).ToList();
    }
}
