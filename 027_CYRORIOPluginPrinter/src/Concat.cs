// Stands in for the product's hidden string class Concat that the printer task reads: it is not decoded; each value
// is the accessor's own name (qualified, so plugin names stay distinct), and the id is a GUID made for this tree.
namespace CYRORIO.Plugin.Printer
{
    internal static class Concat
    {
        internal static string PluginId() => "fc14c451-0a47-440e-a6ba-c0280e735fb2";
        internal static string PluginName() => nameof(Concat) + "." + nameof(PluginName);
        internal static string PluginDescription() => nameof(Concat) + "." + nameof(PluginDescription);
    }
}
