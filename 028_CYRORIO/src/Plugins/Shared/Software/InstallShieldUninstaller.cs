using System;
using System.Threading;
using Microsoft.Win32;
using CanUninstall = CYRORIO.Stat.Models.Entities.CanUninstall;

namespace CYRORIO.Plugins.Shared.Software
{
    /// <summary>InstallShield setup kept under "InstallShield Installation Information".</summary>
    internal class InstallShieldUninstaller : CommandLineUninstaller
    {
        public override CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct) =>
            Value(productKey, "UninstallString")?.Contains("InstallShield Installation Information", StringComparison.OrdinalIgnoreCase) == true ? Stat.Models.Entities.CanUninstall.Yes : 0;

        protected override (string file, string args) GetCommand(RegistryKey productKey) => (Split(Value(productKey, "UninstallString")).file, "-uninst -s");
    }
}
