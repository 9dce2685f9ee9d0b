/*
 * Marks a class whose Command-marked methods Permissions.ReadCommands invokes. The constructor
 * takes the plugin name first, so [CommandClass("hdd", "HddCmd")] sets PluginName "hdd" and
 * PluginCommand "HddCmd".
 */
using System;

namespace CYRORIO.Plugin.Commands.Model
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandClassAttribute : Attribute
    {
        public string PluginCommand { get; set; }
        public string PluginName { get; set; }
        public CommandClassAttribute()
        {
        }
        public CommandClassAttribute(string pluginName, string pluginCommand)
        {
            PluginCommand = pluginCommand;
            PluginName = pluginName;
        }
    }
}
