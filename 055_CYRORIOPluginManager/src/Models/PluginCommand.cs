/*
 * Pairs a command identifier with its string data payload, and both stay settable after
 * construction.
 */
namespace CYRORIO.Plugin.Manager.Models
{
    public class PluginCommand
    {
        public PluginCommand(string commandId, string data)
        {
            CommandId = commandId;
            Data = data;
        }

        public string CommandId { get; set; }

        public string Data { get; set; }
    }
}
