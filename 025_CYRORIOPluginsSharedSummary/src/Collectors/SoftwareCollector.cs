/*
 * Returns installed software with no product exclusions, blocking until the inventory call
 * finishes by reading its Result.
 */
using System.Linq;
using CYRORIO.Plugins.Shared.Software;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    public class SoftwareCollector
    {
        public SoftwareInfo[] GetSoftwareInfo(LoggerWrapper logger, System.Threading.CancellationToken cancellationToken)
        {
            return new SoftwareInventory(logger).GetInstalledSoftwareList(ExcludeProducts.None, cancellationToken).Result.ToArray();
        }
    }
}
