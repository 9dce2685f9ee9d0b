using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SoftwareInfo = CYRORIO.Stat.Models.Entities.SoftwareInfo;

namespace CYRORIO.Plugins.Shared.Software
{
    public interface ISoftwareInventory
    {
        Task<IReadOnlyCollection<SoftwareInfo>> GetInstalledSoftwareListPerMachine(ExcludeProducts exclude, CancellationToken ct);
        Task<IReadOnlyCollection<UsersSoftwareInfo>> GetInstalledSoftwareListPerUser(CancellationToken ct);
        Task<IReadOnlyCollection<SoftwareInfo>> GetInstalledSoftwareList(ExcludeProducts exclude, CancellationToken ct);
        Task<bool> CanUninstallProductAsync(string productID, string productName, CancellationToken ct);
        Task<UninstallProductResult> UninstallProductAsync(string productID, string productName, IProgress<string> progress, TimeSpan timeout, CancellationToken ct);
        Task<WingetProductResult> InstallSoftwareUsingWingetAsync(string commandData, IProgress<string> progress, TimeSpan timeout, CancellationToken ct);
        Task<WingetProductResult> UpdateSoftwareUsingWingetAsync(string commandData, IProgress<string> progress, TimeSpan timeout, CancellationToken ct);
        Task<WingetSearchResult> SearchSoftwareUsingWingetAsync(string commandData, IProgress<string> progress, TimeSpan timeout, CancellationToken ct);
        Task<WingetDetailResult> DetailSoftwareUsingWingetAsync(string commandData, IProgress<string> progress, TimeSpan timeout, CancellationToken ct);
    }
}
