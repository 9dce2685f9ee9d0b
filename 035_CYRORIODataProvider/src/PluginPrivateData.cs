/*
 * Carries a PrivateData value for IPrivateData through a settable property.
 */
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.DataProvider
{
    public class PluginPrivateData : IPrivateData
    {
        public PluginPrivateData()
        {
        }

        public PrivateData PrivateData { get; set; }
    }
}
