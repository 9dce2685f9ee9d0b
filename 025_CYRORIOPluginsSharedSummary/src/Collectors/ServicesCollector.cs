/*
 * Returns the current service list from a new ServicesExplorer on each call, with this collector
 * passed as its Common context.
 */
using System.Collections.Generic;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Plugins.Extensions.ServicesExp;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    /// <summary>
    /// Сбор данных о состоянии служб.
    /// </summary>
    public class ServicesCollector : Common
    {
        public ServicesCollector(Common common) : base(common)
        {
        }

        public List<ServiceInfo> GetServices()
        {
            return new ServicesExplorer(this).GetInfo_();
        }
    }
}
