using CYRORIO.DataProvider;
using CYRORIO.Plugin.Base.Attributes;

namespace CYRORIO.Plugin.Hardware
{
    /// <summary>
    /// Runs on the command and hourly, with a first run at startup (every schedule starts with a run).
    /// </summary>
    [CommandTask("HardwareCmd")]
    [ScheduleEverySixtyMinutesTask]
    public class PluginTaskGetHardwareInfo : PluginTaskCommonAsync<Plugin_HardwareInventory_Services>
    {

    }
}
