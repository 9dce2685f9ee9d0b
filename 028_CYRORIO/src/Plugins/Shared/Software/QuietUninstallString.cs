using System.Threading;
using Microsoft.Win32;
using CanUninstall = CYRORIO.Stat.Models.Entities.CanUninstall;

namespace CYRORIO.Plugins.Shared.Software
{
    /// <summary>The product names its own silent command line.</summary>
    internal class QuietUninstallString : CommandLineUninstaller
    {
        public override CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct) =>
            !string.IsNullOrWhiteSpace(Value(productKey, "QuietUninstallString")) ? Stat.Models.Entities.CanUninstall.Yes : 0;

        protected override (string file, string args) GetCommand(RegistryKey productKey) => Split(Value(productKey, "QuietUninstallString"));
    }
}
