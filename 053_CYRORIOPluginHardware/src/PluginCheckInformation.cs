namespace CYRORIO.Plugin.Hardware
{
    /// <summary>Identity of the hardware plugin; the GUID must stay the same across versions. The name is the stat type of
    /// its result, under which the agent pools the report for upload; the description is a placeholder.</summary>
    internal static class PluginCheckInformation
    {
        public const string PluginGuid = "2e680cc9-73e0-4f5d-8d49-60caf156095f";
        public const string PluginName = "hardware";
        public const string PluginDescription = nameof(PluginCheckInformation) + "." + nameof(PluginDescription);
    }
}
