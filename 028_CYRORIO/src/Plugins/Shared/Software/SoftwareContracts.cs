using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using CYRORIO.Plugins.Extensions.ProcessAsyncExecutor;
using SoftwareInfo = CYRORIO.Stat.Models.Entities.SoftwareInfo;
using CanUninstall = CYRORIO.Stat.Models.Entities.CanUninstall;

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

    /// <summary>
    /// The inventory tests CriticalUpdate and SystemComponent; the plugin's names are the same flags.
    /// </summary>
    [Flags]
    public enum ExcludeProducts
    {
        None = 0,
        CriticalUpdate = 1,
        SystemComponent = 2,
        Msi = CriticalUpdate,
        WindowsInstaller = CriticalUpdate,
        SystemComponents = SystemComponent,
    }

    internal interface IProductUninstaller
    {
        CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct);
        Task<UninstallProductResult> Uninstall(RegistryKey productKey, IProgress<string> progress, TimeSpan timeout, CancellationToken ct);
    }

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

    /// <summary>Windows Installer products: key named by the product code, WindowsInstaller = 1.</summary>
    internal class MsiUninstaller : CommandLineUninstaller
    {
        protected override int[] SuccessCodes => new[] { 0, 1605, 1641, 3010 };

        public override CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct) =>
            Value(productKey, "WindowsInstaller") == "1" && Guid.TryParse(Path.GetFileName(productKey.Name), out _) ? Stat.Models.Entities.CanUninstall.Yes : 0;

        protected override (string file, string args) GetCommand(RegistryKey productKey) =>
            ("msiexec.exe", $"/x {Path.GetFileName(productKey.Name)} /qn /norestart");
    }

    /// <summary>Inno Setup: key name ends with _is1.</summary>
    internal class InnoSetupUninstaller : CommandLineUninstaller
    {
        public override CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct) =>
            productKey.Name.EndsWith("_is1", StringComparison.OrdinalIgnoreCase) && Value(productKey, "UninstallString") != null ? Stat.Models.Entities.CanUninstall.Yes : 0;

        protected override (string file, string args) GetCommand(RegistryKey productKey) =>
            (Split(Value(productKey, "UninstallString")).file, "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART");
    }

    /// <summary>The product names its own silent command line.</summary>
    internal class QuietUninstallString : CommandLineUninstaller
    {
        public override CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct) =>
            !string.IsNullOrWhiteSpace(Value(productKey, "QuietUninstallString")) ? Stat.Models.Entities.CanUninstall.Yes : 0;

        protected override (string file, string args) GetCommand(RegistryKey productKey) => Split(Value(productKey, "QuietUninstallString"));
    }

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

    /// <summary>InstallShield setup kept under "InstallShield Installation Information".</summary>
    internal class InstallShieldUninstaller : CommandLineUninstaller
    {
        public override CanUninstall CanUninstall(RegistryKey productKey, bool fast, CancellationToken ct) =>
            Value(productKey, "UninstallString")?.Contains("InstallShield Installation Information", StringComparison.OrdinalIgnoreCase) == true ? Stat.Models.Entities.CanUninstall.Yes : 0;

        protected override (string file, string args) GetCommand(RegistryKey productKey) => (Split(Value(productKey, "UninstallString")).file, "-uninst -s");
    }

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

    internal static class DisposableExtensions
    {
        /// <summary>
        /// Yields the item (null included) and disposes it once the enumeration ends.
        /// </summary>
        public static IEnumerable<T> Use<T>(this T disposable) where T : class, IDisposable
        {
            try
            {
                yield return disposable;
            }
            finally
            {
                disposable?.Dispose();
            }
        }
    }

    internal static class langString
    {
        public const string Default_domain = ".";
        public const string Invalid_ = "Invalid user name: ";
        public const string Must_have_password = "A password is required.";
    }
}
