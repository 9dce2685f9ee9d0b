/*
 * Returns the PnP devices reported by HardwareInventory, keeping their order and dropping every
 * device that HardwareCollectorExcludeLists.Find matches.
 */
using CYRORIO.Plugins.Shared.Hardware;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Root;
using System.Collections.Generic;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    public class HardwareCollector
    {
        public PnpDeviceInfo[] GetHardwareInfo()
        {
            // default is passed as the argument to GetPnpDeviceInfo.
            var summaryInfoList = new HardwareInventory().GetPnpDeviceInfo(default);
            var result = new List<PnpDeviceInfo>();

            var excludeLists = new HardwareCollectorExcludeLists();
            foreach (var i in summaryInfoList)
            {
                if (!excludeLists.Find(i))
                {
                    result.Add(i);
                }
            }

            return result.ToArray();
        }
    }
}
