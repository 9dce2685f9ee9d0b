using System.Diagnostics;
using CYRORIO.Alert.Models.NotificationSettings;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.Extensions.PostAction;

/// <summary>
/// Runs the post-action scripts set for new alerts: the General script and the script named after
/// the alert's type, each from a temporary file through the system shell, without waiting.
/// </summary>
public static class PostAction
{
	public static void Processing(Common caller, CyrorioAlertPostActionScript scripts, List<SummaryAlertInfo> alerts)
	{
		if (scripts == null || alerts == null) return;
		foreach (var alert in alerts.Where(a => a.IsNewAlert))
		{
			var own = alert.Type == null ? null : typeof(CyrorioAlertPostActionScript).GetProperty(alert.Type)?.GetValue(scripts) as string;
			foreach (var script in new[] { scripts.General, own }.Where(s => !string.IsNullOrWhiteSpace(s)))
			{
				try
				{
					var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + (OperatingSystem.IsWindows() ? ".cmd" : ".sh"));
					File.WriteAllText(file, script);
					caller.Information($"Post action for alert {alert.Type}: {file}");
					Process.Start(OperatingSystem.IsWindows() ? "cmd.exe" : "/bin/sh", OperatingSystem.IsWindows() ? $"/c \"{file}\"" : file)?.Dispose();
				}
				catch (Exception ex)
				{
					caller.Error(ex);
				}
			}
		}
	}
}
