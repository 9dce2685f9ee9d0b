// Stands in for the product's hidden string class __Plugin that the event log task reads: it is not decoded; each
// value is the member's own name (qualified, so plugin names stay distinct), and the id is a GUID made for this tree.
namespace CYRORIO.Plugin.EventLogNS
{
    internal static class __Plugin
    {
        internal static string PluginGUID => "e8a1556d-1a69-402e-a98f-f078b4edead8";
        internal static string PluginName => nameof(__Plugin) + "." + nameof(PluginName);
        internal static string __AgentType => nameof(__Plugin) + "." + nameof(__AgentType);
    }
}
