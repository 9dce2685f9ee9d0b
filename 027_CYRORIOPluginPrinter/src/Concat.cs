// Stands in for the product's hidden string class Concat that the printer task reads: it is not decoded; the plugin
// name is the stat type of its result (the agent pools the report for upload under it), the description is the
// accessor's own name, and the id is a GUID made for this tree.
namespace CYRORIO.Plugin.Printer
{
    internal static class Concat
    {
        internal static string PluginId() => "fc14c451-0a47-440e-a6ba-c0280e735fb2";
        internal static string PluginName() => CYRORIO.Stat.Models.StatTypes.Printer;
        internal static string PluginDescription() => nameof(Concat) + "." + nameof(PluginDescription);
    }
}
