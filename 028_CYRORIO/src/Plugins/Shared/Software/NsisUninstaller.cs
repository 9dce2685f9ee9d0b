using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using CanUninstall = CYRORIO.Stat.Models.Entities.CanUninstall;

namespace CYRORIO.Plugins.Shared.Software
{
    /// <summary>Nullsoft installers: the uninstaller executable carries the Nullsoft marker; /S is silent.</summary>
    internal class NsisUninstaller : CommandLineUninstaller
    {
        public override CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct)
        {
            var uninstall = Value(productKey, "UninstallString");
            if (uninstall == null)
                return 0;
            var file = Split(uninstall).file;
            if (!File.Exists(file))
                return 0;
            if (fast)
                return Regex.IsMatch(Path.GetFileName(file), "^uninst", RegexOptions.IgnoreCase) ? Stat.Models.Entities.CanUninstall.Yes : 0;
            return File.ReadAllText(file).Contains("Nullsoft", StringComparison.Ordinal) ? Stat.Models.Entities.CanUninstall.Yes : 0;
        }

        protected override (string file, string args) GetCommand(RegistryKey productKey) => (Split(Value(productKey, "UninstallString")).file, "/S");
    }
}
