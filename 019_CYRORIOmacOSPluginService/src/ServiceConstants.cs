namespace CYRORIO.macOS.Plugin.Service
{
    /// <summary>
    /// The service plugin's identity: name (also its log source), GUID, description. The name is the stat type of its
    /// result, under which the agent pools the report; the description is a placeholder.
    /// </summary>
    internal static class ServiceConstants
    {
        internal const string PLUGIN_NAME = CYRORIO.Stat.Models.StatTypes.Service;
        internal const string PLUGIN_GUID = "48cf703c-843a-4ba2-bafe-c4b036f39813";
        internal const string PLUGIN_SHORT_DESCRIPTION = nameof(ServiceConstants) + "." + nameof(PLUGIN_SHORT_DESCRIPTION);
    }
}
