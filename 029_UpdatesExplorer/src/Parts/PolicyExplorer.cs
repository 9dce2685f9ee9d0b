using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Models.Policy.UpdatesPolicy;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using Command = CYRORIO.Plugin.Commands.Model.Command;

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
