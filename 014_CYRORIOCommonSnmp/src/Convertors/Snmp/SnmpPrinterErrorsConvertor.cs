/*
 * Decodes a bit field from the first SNMP variable's bytes into the names of the enum flags set in
 * it, and returns them as one property named Errors, joined by commas. Convert hands the bytes to
 * GetErrors, which is static and public, so it can be called without an instance. Raw output keeps
 * each variable's Id, Data and Bytes.
 */
using System;
using System.Linq;
using CYRORIO.Common.Snmp.Convertors.Snmp.Enums;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public class SnmpPrinterErrorsConvertor : SnmpConvertorBase
    {
        public override SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw)
        {
            if (variables.Length == 0)
            {
                return new SnmpDeviceHumanProperty[0];
            }

            var errors = GetErrors(variables[0].Bytes);

            // The name is fixed as Errors, so propertyName is not used here.
            var result = new SnmpDeviceHumanProperty
            {
                Name = "Errors", Value = variables.Length == 0 ? null : string.Join(", ", errors)
            };

            if (includeRaw)
            {
                result.RawHeader = new SnmpDeviceHumanProperty.RawHeaderData
                {
                    Root = string.Empty,
                    Headers = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {string.Empty, "errors"}
                    }
                };
                result.RawData = variables.Select(x => new SnmpDeviceHumanProperty.RawValue
                {
                    Oid = x.Id,
                    Value = x.Data,
                    Bytes = x.Bytes
                }).ToArray();
            }

            return new[]
            {
                result
            };
        }

        public static string[] GetErrors(byte[] bytes)
        {
            HrPrinterDetectedErrorStateEnum value;
            // A 4-byte value is read from its last two bytes and a 2-byte value from both of its
            // bytes. Any other length, including empty, yields no errors. BitConverter reads in
            // the machine's byte order.
            if (bytes.Length == 4)
            {
                value = (HrPrinterDetectedErrorStateEnum) BitConverter.ToInt16(bytes, 2);
            }
            else if (bytes.Length == 2)
            {
                value = (HrPrinterDetectedErrorStateEnum) BitConverter.ToInt16(bytes, 0);
            }
            else
            {
                return new string[0];
            }

            var errors = new System.Collections.Generic.List<HrPrinterDetectedErrorStateEnum>();
            // Enum.GetValues lists members in ascending value order, so the names come out in that
            // order; each member whose bits are all set in value is kept.
            foreach (HrPrinterDetectedErrorStateEnum val in Enum.GetValues(typeof(HrPrinterDetectedErrorStateEnum)))
            {
                if (value.HasFlag(val))
                {
                    errors.Add(val);
                }
            }

            return errors.Select(x => $"{x}").ToArray();
        }
    }
}
