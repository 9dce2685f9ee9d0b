/*
 * Pairs a plugin name with an operating system identifier.
 */
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.Models.Policy.Common
{
    public class Compatibility
    {
        public string PluginName { get; set; }

        public OperatingSystemID OperatingSystemID { get; set; }
    }
}
