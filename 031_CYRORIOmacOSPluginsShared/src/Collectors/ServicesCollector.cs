/*
 * Wraps a Services reader that is created and initialised once in the constructor, logging any
 * failure, and returns its service list on demand.
 */
using System;
using System.Collections.Generic;
using Root = CYRORIO.Root;
using System.Linq;
using CYRORIO.macOS.Common;
using CYRORIO.macOS.Common.Models;
using CYRORIO.macOS.Common.OSDataReaders;


namespace CYRORIO.macOS.Plugins.Shared.Collectors
{
    using Stat = CYRORIO.Stat.Models;

    public class ServicesCollector : Root.Common
    {

        Services _services;

        public ServicesCollector(Root.Common common) : base(common)
        {
            try
            {
                _services = new Services(this, false);
                _services.Initialization();
            }
            catch (Exception e)
            {
                Error("ServicesCollector INITs failed", e);
            }

        }

        public List<Stat.Entities.ServiceInfo> GetServices()
        {
            // Builds a new list from GetInfo on every call.
            return _services.GetInfo().ToList();
        }

    }

}
