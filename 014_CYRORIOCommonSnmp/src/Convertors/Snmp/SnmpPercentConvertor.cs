/*
 * Turns an SNMP query into one property that shows the first variable's Data with a percent sign,
 * and keeps every variable as a raw row when asked.
 */
using System.Linq;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpPercentConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            // Only variables[0] feeds the value, so Data "42" becomes "42 %"; any further
            // variables appear only in RawData.
            var result = new SnmpDeviceHumanProperty
            {
                Name = propertyName, Value = $"{variables[0].Data} %"
            };

            // The root and the single header key are empty, and each raw row carries the
            // variable's full Id as its Oid.
            if (includeRaw)
            {
                result.RawHeader = new SnmpDeviceHumanProperty.RawHeaderData
                {
                    Root = string.Empty,
                    Headers = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {string.Empty, "value"}
                    }
                };
                result.RawData = variables.Select(x => new SnmpDeviceHumanProperty.RawValue
                {
                    Oid = x.Id,
                    Value = x.Data
                }).ToArray();
            }

            return new[]
            {
                result
            };
        }
    }
}
