using CYRORIO.Alert.Models.Data;

namespace CYRORIO.Plugins.AlertCommon.Alerts;

/// <summary>A watched service's state as seen at UtcTime.</summary>
public class ServiceStateInfoExtended : AlertServiceState.DetailData.ServiceStateInfo
{
	public DateTime UtcTime { get; set; } = DateTime.UtcNow;

	public AlertServiceState.DetailData.ServiceStateInfo CloneBase() =>
		new() { Name = Name, FullName = FullName, Description = Description, Action = Action };
}

/// <summary>
/// Finds the watched services that are not running and were running (or unseen) at the previous
/// look. A state seen before the last boot counts as running, since the boot started the services
/// anew.
/// </summary>
public class ServiceStateInfoObserver
{
	public const string Running = "Running";

	public List<ServiceStateInfoExtended> CurrentList { get; } = new();

	public List<ServiceStateInfoExtended> Observe(List<ServiceStateInfoExtended> old, List<ServiceStateInfoExtended> current, DateTime? osBootTime, bool onlyRefresh)
	{
		CurrentList.Clear();
		CurrentList.AddRange(current);
		var changes = new List<ServiceStateInfoExtended>();
		foreach (var item in current)
		{
			if (string.Equals(item.Action, Running, StringComparison.OrdinalIgnoreCase)) continue;
			var before = old?.FirstOrDefault(o => string.Equals(o.Name, item.Name, StringComparison.OrdinalIgnoreCase));
			var beforeAction = before == null || before.UtcTime < osBootTime ? Running : before.Action;
			if (!string.Equals(beforeAction, item.Action, StringComparison.OrdinalIgnoreCase))
				changes.Add(item);
		}
		return changes;
	}
}
