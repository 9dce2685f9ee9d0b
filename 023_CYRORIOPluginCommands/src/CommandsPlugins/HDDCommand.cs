/*
 * Declares the "hdd" plugin's single command; Permissions.ReadCommands invokes GetInfo, which
 * registers "GetInfo" as a passive ID.
 */
using CYRORIO.Plugin.Commands.Model;
using System;

namespace CYRORIO.Plugin.Commands.CommandsPlugins
{
    [CommandClass("hdd", "HddCmd")]
    public static class HDDCommand
    {
        [Command("")]
        public static Command GetInfo()
        {
            return new Command().AddId(HDDCommandID.GetInfo).RegAsPassive();
        }
    }

    [Serializable]
    public static class HDDCommandID
    {
        public static string GetInfo { get; } = "GetInfo";
    }
}
