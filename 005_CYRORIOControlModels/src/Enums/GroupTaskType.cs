/*
 * Group task kinds; PluginCommand is zero, so it is the default value.
 */
namespace CYRORIO.Control.Models.Enums
{
	public enum GroupTaskType
	{
		PluginCommand = 0,
		RunScript = 1,
		InstallSoftware = 2,
		Policy = 3
	}
}
