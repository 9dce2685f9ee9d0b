using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using CYRORIO.Plugins.Extensions.ProcessAsyncExecutor;
using CanUninstall = CYRORIO.Stat.Models.Entities.CanUninstall;

namespace CYRORIO.Plugins.Shared.Software
{
    /// <summary>
    /// Runs a command line taken from the product's key and maps its exit code.
    /// </summary>
    internal abstract class CommandLineUninstaller : IProductUninstaller
    {
        protected virtual int[] SuccessCodes => new[] { 0 };

        public abstract CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct);

        protected abstract (string file, string args) GetCommand(RegistryKey productKey);

        public async Task<UninstallProductResult> Uninstall(RegistryKey productKey, IProgress<string> progress, TimeSpan timeout, CancellationToken ct)
        {
            var (file, args) = GetCommand(productKey);
            int code = await ProcessAsyncExecutor.RunAsyncWithTimeout(file, args, progress, progress, timeout, ct);
            var result = SoftwareInventory.CreateUninstallationResultFromErrorCode(productKey.GetValue("DisplayName")?.ToString(), code, SuccessCodes);
            result.IsRebootRequired = code == 3010 || code == 1641;
            return result;
        }

        protected static string Value(RegistryKey key, string name) => key.GetValue(name)?.ToString();

        /// <summary>
        /// Splits "\"C:\path\unins000.exe\" /x" or "C:\path\uninst.exe /x" into file and arguments.
        /// </summary>
        protected static (string file, string args) Split(string commandLine)
        {
            commandLine = commandLine.Trim();
            if (commandLine.StartsWith("\""))
            {
                int end = commandLine.IndexOf('"', 1);
                return (commandLine.Substring(1, end - 1), commandLine.Substring(end + 1).Trim());
            }
            int exe = commandLine.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exe < 0 ? (commandLine, string.Empty) : (commandLine.Substring(0, exe + 4), commandLine.Substring(exe + 4).Trim());
        }
    }
}
