/*
 * Declares the "SoftwareCmd" task on the software inventory services, scheduled every sixty
 * minutes.
 */
using CYRORIO.DataProvider;
using CYRORIO.Plugin.Base.Attributes;

namespace CYRORIO.Plugin.Software;

[CommandTask("SoftwareCmd")]
[ScheduleEverySixtyMinutesTask(true, false, false)]
public class PluginTaskGetSoftwareInfoEx : PluginTaskCommonAsync<Plugin_SoftwareInventory_Services>
{
}
