/*
 * One named temperature reading, held in the host's nested list so each value stays paired with
 * its instance name.
 */
using System;

namespace CYRORIO.Stat.Models.Entities
{
    public class TemperatureInfo
    {
        [Nest.PropertyName("InstanceName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string InstanceName { get; set; }
        [Nest.Number(Nest.NumberType.Double, Name = "CurrentTemperature")]
        public double CurrentTemperature { get; set; }
    }
}
