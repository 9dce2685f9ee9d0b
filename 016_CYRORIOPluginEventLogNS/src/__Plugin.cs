// Stands in for the product's hidden string class __Plugin that the event log task reads: it is not decoded; the
// plugin name is the stat type of its result (the agent pools the report for upload under it), the other value is the
// member's own name, and the id is a GUID made for this tree.
namespace CYRORIO.Plugin.EventLogNS
{
    internal static class __Plugin
    {
        internal static string PluginGUID => "e8a1556d-1a69-402e-a98f-f078b4edead8";
        internal static string PluginName => CYRORIO.Stat.Models.StatTypes.EventLog;
        internal static string __AgentType => nameof(__Plugin) + "." + nameof(__AgentType);
    }
}
