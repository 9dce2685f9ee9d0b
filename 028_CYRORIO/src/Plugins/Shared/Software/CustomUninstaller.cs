using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using CanUninstall = CYRORIO.Stat.Models.Entities.CanUninstall;

namespace CYRORIO.Plugins.Shared.Software
{
    /// <summary>An UninstallString that is itself an msiexec command line: run it as a silent removal.</summary>
    internal class CustomUninstaller : CommandLineUninstaller
    {
        private static readonly Regex MsiExec = new(@"msiexec(\.exe)?\s+/[IX]\s*(\{[0-9A-F-]+\})", RegexOptions.IgnoreCase);
        protected override int[] SuccessCodes => new[] { 0, 1605, 1641, 3010 };

        public override CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct) =>
            MsiExec.IsMatch(Value(productKey, "UninstallString") ?? "") ? Stat.Models.Entities.CanUninstall.Yes : 0;

        protected override (string file, string args) GetCommand(RegistryKey productKey) =>
            ("msiexec.exe", $"/x {MsiExec.Match(Value(productKey, "UninstallString")).Groups[2].Value} /qn /norestart");
    }
}
