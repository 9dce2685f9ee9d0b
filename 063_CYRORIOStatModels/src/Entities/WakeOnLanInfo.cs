/*
 * Pairs one MAC address with its wake-on-LAN flag; a null flag in the source indexes as false.
 */
using System;

namespace CYRORIO.Stat.Models.Entities
{
    public class WakeOnLanInfo
    {
        [Nest.PropertyName("MacAddress")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string MacAddress { get; set; }
        [Nest.Boolean(Name = "WakeOnLanEnabled", NullValue = false)]
        public bool WakeOnLanEnabled { get; set; }
    }
}
