/*
 * Binds the command task name SoftwareCmdEx to the generic async base over
 * Plugin_SoftwareInventory_ServicesEx, adding no members of its own.
 */
using Microsoft.Extensions.Logging;
using CYRORIO.DataProvider;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Software.Commands;

namespace CYRORIO.Plugin.Software
{
    [CommandTask("SoftwareCmdEx")]
    public class PluginTaskGetSoftwareInfo : PluginTaskCommonAsync<Plugin_SoftwareInventory_ServicesEx>
    {
    }
}
