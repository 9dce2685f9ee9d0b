using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.DataProvider;
using CYRORIO.Plugins.Shared.Software;

namespace CYRORIO.Plugin.Software;

public class GetInstalledSoftwareListPerUser : IPluginCommandHandler
{
    private readonly ISoftwareInventory _liveInventory;

    public GetInstalledSoftwareListPerUser(ISoftwareInventory softwareInventory) => _liveInventory = softwareInventory;

    [PluginCommand("GetInstalledSoftwareListPerUser", Description = "TODO: Description")]
    public async Task<IReadOnlyCollection<UsersSoftwareInfo>> Execute(CancellationToken ct)
    {
        var installedSoftwareList = await _liveInventory.GetInstalledSoftwareListPerUser(ct);
        // OrderBy is a stable sort with the default string comparer. ToList materializes it, so
        // callers don't re-run the sort on each enumeration.
        return installedSoftwareList.OrderBy(s => s.Name).ToList();
    }
}
