using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Root;

namespace CYRORIO.Plugins.Extensions.Location
{
    /// <summary>The host's location as the agent's settings name it ("Location").</summary>
    public class LocationReader : Common
    {
        public LocationReader(Common common) : base(common) { }

        public string GetLocation(PluginTaskContextWrapper context) => context.GetSettingValue("Location");
    }
}
