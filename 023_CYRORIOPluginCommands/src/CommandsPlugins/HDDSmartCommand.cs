/*
 * Declares the "hddsmart" plugin's single command; when Permissions.ReadCommands invokes GetInfo
 * by reflection, the call records "GetInfo" as passive, which read-only mode lets through.
 */
using CYRORIO.Plugin.Commands.Model;
using System;

namespace CYRORIO.Plugin.Commands.CommandsPlugins
{
    [CommandClass("hddsmart", "HddsmartCmd")]
    public static class HDDSmartCommand
    {
        [Command("")]
        public static Command GetInfo()
        {
            return new Command().AddId(HDDSmartCommandID.GetInfo).RegAsPassive();
        }
    }

    [Serializable]
    public static class HDDSmartCommandID
    {
        public static string GetInfo { get; } = "GetInfo";
    }
}
