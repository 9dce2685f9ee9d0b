using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using CanUninstall = CYRORIO.Stat.Models.Entities.CanUninstall;

namespace CYRORIO.Plugins.Shared.Software
{
    internal interface IProductUninstaller
    {
        CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct);
        Task<UninstallProductResult> Uninstall(RegistryKey productKey, IProgress<string> progress, TimeSpan timeout, CancellationToken ct);
    }
}
