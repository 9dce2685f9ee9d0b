using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using CanUninstall = CYRORIO.Stat.Models.Entities.CanUninstall;

namespace CYRORIO.Plugins.Shared.Software
{
    /// <summary>Windows Installer products: key named by the product code, WindowsInstaller = 1.</summary>
    internal class MsiUninstaller : CommandLineUninstaller
    {
        protected override int[] SuccessCodes => new[] { 0, 1605, 1641, 3010 };

        public override CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct) =>
            Value(productKey, "WindowsInstaller") == "1" && Guid.TryParse(Path.GetFileName(productKey.Name), out _) ? Stat.Models.Entities.CanUninstall.Yes : 0;

        protected override (string file, string args) GetCommand(RegistryKey productKey) =>
            ("msiexec.exe", $"/x {Path.GetFileName(productKey.Name)} /qn /norestart");
    }
}
