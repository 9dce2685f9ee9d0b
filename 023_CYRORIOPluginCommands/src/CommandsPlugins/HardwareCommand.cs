/*
 * Declares the "hardware" plugin's single command; when Permissions.ReadCommands invokes GetInfo,
 * it only records "GetInfo" in the passive list, and the built command is discarded.
 */
using CYRORIO.Plugin.Commands.Model;
using System;

namespace CYRORIO.Plugin.Commands.CommandsPlugins
{
    [CommandClass("hardware", "HardwareCmd")]
    public static class HardwareCommand
    {
        [Command("")]
        public static Command GetInfo()
        {
            return new Command().AddId(HardwareCommandID.GetInfo).RegAsPassive();
        }
    }

    [Serializable]
    public static class HardwareCommandID
    {
        public static string GetInfo { get; } = "GetInfo";
    }
}
