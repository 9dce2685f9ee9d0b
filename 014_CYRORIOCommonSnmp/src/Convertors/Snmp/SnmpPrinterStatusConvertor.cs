/*
 * Reads one printer status OID out of the SNMP variables, maps it to a name through
 * HrPrinterStatusEnum with the base-class helper, and returns it as a single property named
 * Status. When raw output is requested, every variable is added as a raw row.
 */
using System.Linq;
using CYRORIO.Common.Snmp.Convertors.Snmp.Enums;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpPrinterStatusConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            // The dictionary lets the status be found by its exact Id wherever it sits in the
            // array; duplicate Ids make ToDictionary throw.
            var context = variables.ToDictionary(x => x.Id, x => x);

            GetEnumValue<HrPrinterStatusEnum>("1.3.6.1.2.1.25.3.5.1.1.1", context, out var value, out var item);

            // The name is fixed as Status, so propertyName is not used.
            var result = new SnmpDeviceHumanProperty
            {
                Name = "Status", Value = value
            };

            if (includeRaw)
            {
                result.RawHeader = new SnmpDeviceHumanProperty.RawHeaderData
                {
                    Root = string.Empty,
                    Headers = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {string.Empty, "status"}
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
