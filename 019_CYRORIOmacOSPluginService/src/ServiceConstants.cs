namespace CYRORIO.macOS.Plugin.Service
{
    /// <summary>
    /// The service plugin's identity: name (also its log source), GUID, description.
    /// </summary>
    internal static class ServiceConstants
    {
        internal const string PLUGIN_NAME = "macOSService";
        internal const string PLUGIN_GUID = "48cf703c-843a-4ba2-bafe-c4b036f39813";
        internal const string PLUGIN_SHORT_DESCRIPTION = "macOS launchd services";
    }
}
