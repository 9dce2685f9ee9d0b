using System;
using System.Threading;
using Microsoft.Win32;
using CanUninstall = CYRORIO.Stat.Models.Entities.CanUninstall;

namespace CYRORIO.Plugins.Shared.Software
{
    /// <summary>Inno Setup: key name ends with _is1.</summary>
    internal class InnoSetupUninstaller : CommandLineUninstaller
    {
        public override CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct) =>
            productKey.Name.EndsWith("_is1", StringComparison.OrdinalIgnoreCase) && Value(productKey, "UninstallString") != null ? Stat.Models.Entities.CanUninstall.Yes : 0;

        protected override (string file, string args) GetCommand(RegistryKey productKey) =>
            (Split(Value(productKey, "UninstallString")).file, "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART");
    }
}
