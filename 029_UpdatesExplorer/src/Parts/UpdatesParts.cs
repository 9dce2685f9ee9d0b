using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Models.Policy.UpdatesPolicy;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using Microsoft.Win32;
using WUApiLib;
using Command = CYRORIO.Plugin.Commands.Model.Command;

namespace UpdatesExplorer.Interfaces
{
    public interface IActionState
    {
        bool IsRefresh { get; }
        bool IsDownload { get; }
        bool IsIdle { get; }
        bool IsInstall { get; }
        bool IsUninstall { get; }
        bool IsDownladOrInstallOrUninstall { get; }
        void Refresh();
        void Download();
        void Install();
        void Uninstall();
        void Idle();
        void Start();
    }
}

namespace UpdatesExplorer
{
    /// <summary>
    /// The map of installed and available updates and the job status, kept in memory and in CommonPaths'
    /// UpdatesInstalledFile, UpdatesAvailableFile and UpdatesStatusFile (which the summary reads).
    /// </summary>
    public class UpdatesMapExplorer : Common
    {
        public static object StatusLocker { get; } = new object();
        public UpdateStatus UpdateStatus { get; private set; }
        public DateTime? LastRefreshTime { get; set; }
        public UpdateCollection UpdateCollectionAvailable { get; private set; } = new UpdateCollectionClass();
        public Action<string> ProgressEvent { get; set; }

        public UpdatesMapExplorer(Common common) : base(common)
        {
            UpdateStatus = Read<UpdateStatus>(CommonPaths.UpdatesStatusFile) ?? new UpdateStatus();
        }

        public UpdateStatus GetStatus() => UpdateStatus;

        /// <summary>Keeps and writes the status; a final status (done) is also logged with its source.</summary>
        public void SetStatus(UpdateStatus status, string source, bool done)
        {
            UpdateStatus = status;
            Write(CommonPaths.UpdatesStatusFile, status);
            if (done)
                Information($"{source}: {Serialize(status)}");
        }

        public void RefreshInstalled()
        {
            ProgressEvent?.Invoke("Reading installed updates");
            var dates = UpdatesSearcher.UpdatesHistorySync();
            var result = UpdatesSearcher.UpdatesSearchSync(UpdatesSearcher.FIND_INSTALLED_UPDATES);
            Write(CommonPaths.UpdatesInstalledFile, Convert(result.Updates, dates));
        }

        public void RefreshAvailable()
        {
            ProgressEvent?.Invoke("Searching available updates");
            var result = UpdatesSearcher.UpdatesSearchSync(UpdatesSearcher.FIND_AVAILABLE_UPDATES);
            UpdateCollectionAvailable = result.Updates;
            Write(CommonPaths.UpdatesAvailableFile, Convert(result.Updates, new Dictionary<string, DateTime>()));
        }

        public List<UpdateInfo> GetAvailable() => Read<List<UpdateInfo>>(CommonPaths.UpdatesAvailableFile) ?? new List<UpdateInfo>();

        public List<UpdateInfo> GetInstalled() => Read<List<UpdateInfo>>(CommonPaths.UpdatesInstalledFile) ?? new List<UpdateInfo>();

        private static List<UpdateInfo> Convert(UpdateCollection updates, Dictionary<string, DateTime> dates) =>
            updates.Cast<IUpdate2>().Select(u => IUpdateToUpdateInfo.Convert(u, dates)).Where(u => u != null).ToList();

        private T Read<T>(string file) where T : class => File.Exists(file) ? Deserialize<T>(File.ReadAllText(file)) : null;

        private void Write(string file, object data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, Serialize(data));
        }
    }

    /// <summary>
    /// Automatic Windows Update and OS upgrade switches in the WindowsUpdate policy keys.
    /// </summary>
    public class UpdatesRegistrySettings : Common
    {
        private const string AutoUpdateKey = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU";
        private const string UpdateKey = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";

        public UpdatesRegistrySettings(Common common) : base(common) { }

        public bool IsAutoUpdateEnabled()
        {
            using var key = Registry.LocalMachine.OpenSubKey(AutoUpdateKey);
            return key?.GetValue("NoAutoUpdate")?.ToString() != "1";
        }

        public bool AutoUpdateEnable() => SetValue(AutoUpdateKey, "NoAutoUpdate", 0);
        public bool AutoUpdateDisable() => SetValue(AutoUpdateKey, "NoAutoUpdate", 1);
        public bool OSUpgradeEnable() => SetValue(UpdateKey, "DisableOSUpgrade", 0);
        public bool OSUpgradeDisable() => SetValue(UpdateKey, "DisableOSUpgrade", 1);

        private static bool SetValue(string path, string name, int value)
        {
            using var key = Registry.LocalMachine.CreateSubKey(path);
            key.SetValue(name, value, RegistryValueKind.DWord);
            return true;
        }
    }
}

namespace UpdatesExplorer.Policy
{
    /// <summary>
    /// The updates policy: which available updates to install, and when to reboot after installing.
    /// </summary>
    public class PolicyExplorer : Common
    {
        public UpdatesPolicy Policy { get; private set; }

        public PolicyExplorer(Common common) : base(common)
        {
            if (File.Exists(CommonPaths.UpdatesPolicyFile))
                Policy = Deserialize<UpdatesPolicy>(File.ReadAllText(CommonPaths.UpdatesPolicyFile));
        }

        public void NewPolicyIncoming(UpdatesPolicy policy, Command command)
        {
            Policy = policy;
            Directory.CreateDirectory(Path.GetDirectoryName(CommonPaths.UpdatesPolicyFile));
            File.WriteAllText(CommonPaths.UpdatesPolicyFile, Serialize(policy));
            Information($"New updates policy from command {command?.Id}");
        }

        /// <summary>
        /// Updates of the policy's categories and severities, not excluded, released at least DeferInstall ago:
        /// their KB (or "ID"+update id) as a comma list.
        /// </summary>
        public string Select(UpdateInfo[] available, UpdatesPolicy policy)
        {
            var categories = policy.Categories.Select(c => c.ToString()).ToList();
            var severities = policy.SeverityLevels.Select(s => s.ToString()).ToList();
            var selected = available.Where(u =>
                (categories.Count == 0 || u.Categories.Any(c => categories.Contains(c.Replace(" ", ""), StringComparer.OrdinalIgnoreCase))) &&
                (severities.Count == 0 || severities.Contains(string.IsNullOrEmpty(u.Severity) ? nameof(SeverityLevel.Unspecified) : u.Severity, StringComparer.OrdinalIgnoreCase)) &&
                !policy.ExcludeUpdates.Contains(u.KB, StringComparer.OrdinalIgnoreCase) &&
                (policy.DeferInstall == null || u.LastDeploymentChangeTimeUTC + policy.DeferInstall <= DateTime.UtcNow));
            return string.Join(",", selected.Select(u => u.KB));
        }

        /// <summary>
        /// Waits until the policy's reboot time of day (telling the user NotifyUserBeforeRebootTime before), then restarts.
        /// </summary>
        public void RebootRequired(CancellationToken cancellationToken, Command command)
        {
            if (Policy?.RebootTime == null)
                return;
            var now = DateTime.Now;
            var reboot = now.Date + Policy.RebootTime.Value;
            if (reboot < now)
                reboot = reboot.AddDays(1);
            var notice = Policy.NotifyUserBeforeRebootTime ?? TimeSpan.Zero;
            Information($"Reboot scheduled at {reboot} by command {command?.Id}");
            if (reboot - notice > now)
                cancellationToken.WaitHandle.WaitOne(reboot - notice - now);
            if (cancellationToken.IsCancellationRequested)
                return;
            System.Diagnostics.Process.Start("shutdown.exe", $"/r /t {(int)notice.TotalSeconds} /c \"Restart to finish installing updates\"");
        }
    }
}

namespace UpdatesExplorer.Tools
{
    /// <summary>
    /// Installed packages as DISM lists them (written to CommonPaths.UpdatesDir): a KB can be uninstalled when a package names it.
    /// </summary>
    public class DISMUninstaller : Common
    {
        private string _packages = string.Empty;

        public DISMUninstaller(Common common) : base(common) { }

        public void Update()
        {
            var list = Path.Combine(CommonPaths.UpdatesDir, "packages.txt");
            Directory.CreateDirectory(CommonPaths.UpdatesDir);
            using var dism = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dism.exe", "/Online /Get-Packages /Format:Table") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true });
            File.WriteAllText(list, dism.StandardOutput.ReadToEnd());
            dism.WaitForExit();
            _packages = File.ReadAllText(list);
        }

        public bool CanUninstalled(string kb) =>
            !string.IsNullOrEmpty(kb) && _packages.Contains(kb.Replace("KB", "", StringComparison.OrdinalIgnoreCase), StringComparison.OrdinalIgnoreCase);
    }
}
