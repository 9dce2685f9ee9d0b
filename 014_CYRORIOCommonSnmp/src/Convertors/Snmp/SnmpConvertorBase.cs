/*
 * Shared base for converters that turn SNMP walk results into display properties. Subclasses
 * implement Convert and call the static helpers. Each helper looks up one OID in a dictionary
 * keyed by variable Id, reports whether it was found, and hands back both the parsed value and the
 * variable itself; a missing key yields null or zero rather than an error. Further helpers map a
 * numeric code to an enum member name, format byte counts with binary units and decode a
 * DateAndTime octet string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRORIO.Common.Snmp.Models;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Common.Snmp.Convertors.Snmp
{
    public abstract class SnmpConvertorBase : IDisposable
    {
        public abstract SnmpDeviceHumanProperty[] Convert(string propertyName, SnmpVariable[] variables, bool includeRaw);

        /// <summary>
        /// Dispose does nothing here; a subclass that holds resources overrides it.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Returns null when no member of TEnum has the value, e.g. status 7 when no member is
        /// numbered 7. Each member is converted to int through its own type code, so enums of any
        /// integral underlying type compare with the short.
        /// </summary>
        private protected static string GetEnumName<TEnum>(short status) where TEnum : struct, Enum
        {
            if (!Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Select(x => (int) System.Convert.ChangeType(x, x.GetTypeCode())).Contains(status))
            {
                return null;
            }
            return Enum.GetName(typeof(TEnum), (TEnum) Enum.ToObject(typeof(TEnum), status));
        }

        /// <summary>
        /// data is null when the key is absent or the variable has no Bytes; the return value
        /// reports only whether the key was found.
        /// </summary>
        protected static bool GetDataTimeValue(string key, Dictionary<string, SnmpVariable> values, out DateTime? data, out SnmpVariable variable)
        {
            bool result = values.TryGetValue(key, out variable);
            data = variable?.Bytes == null ? null : ConvertToDateTime(variable.Bytes);
            return result;
        }

        protected static bool GetStringValue(string key, Dictionary<string, SnmpVariable> values, out string data, out SnmpVariable variable)
        {
            bool result = values.TryGetValue(key, out variable);
            data = variable?.Data;
            return result;
        }

        /// <summary>
        /// The numeric helpers parse Data with the current culture, so non-numeric or out-of-range
        /// text throws instead of returning false.
        /// </summary>
        protected static bool GetDoubleValue(string key, Dictionary<string, SnmpVariable> values, out double data, out SnmpVariable variable)
        {
            bool result = values.TryGetValue(key, out variable);
            data = variable == null ? 0 : double.Parse(variable.Data);
            return result;
        }

        protected static bool GetShortValue(string key, Dictionary<string, SnmpVariable> values, out short data, out SnmpVariable variable)
        {
            bool result = values.TryGetValue(key, out variable);
            data = variable == null ? (short) 0 : short.Parse(variable.Data);
            return result;
        }

        protected static bool GetLongValue(string key, Dictionary<string, SnmpVariable> values, out long data, out SnmpVariable variable)
        {
            bool result = values.TryGetValue(key, out variable);
            data = variable == null ? 0 : long.Parse(variable.Data);
            return result;
        }

        protected static bool GetIntValue(string key, Dictionary<string, SnmpVariable> values, out int data, out SnmpVariable variable)
        {
            bool result = values.TryGetValue(key, out variable);
            data = variable == null ? 0 : int.Parse(variable.Data);
            return result;
        }

        protected static bool GetEnumValue<TEnum>(string key, Dictionary<string, SnmpVariable> values, out string data, out SnmpVariable variable) where TEnum : struct, Enum
        {
            bool result = values.TryGetValue(key, out variable);
            data = variable == null ? null : GetEnumName<TEnum>(short.Parse(variable.Data));
            return result;
        }

        protected static string BytesToString(long byteCount)
        {
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB
            if (byteCount == 0)
                return "0 " + suf[0];
            long bytes = Math.Abs(byteCount);
            // The power of 1024 picks the unit: 1536 gives place 1 and 1.5, so "1.5 KB"; -2048
            // gives "-2 KB" because the sign is re-applied to the magnitude.
            int place = System.Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);

            if (place > suf.Length - 1)
            {
                throw new Exception($"Error convert bytes to string {byteCount}");
            }

            return (Math.Sign(byteCount) * num) + " " + suf[place];
        }

        protected static DateTime? ConvertToDateTime(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            // The first two bytes are dropped before any fields are read, so all indices below
            // refer to the remaining octets.
            data = data.Skip(2).ToArray();
            // The year arrives big-endian; reversing the pair gives the low-byte-first order that
            // BitConverter reads on little-endian hosts.
            short day = BitConverter.ToInt16(data.Take(2).Reverse().ToArray(), 0);
            byte month = data[2];
            byte date = data[3];
            byte hours = data[4];
            byte min = data[5];
            byte sec = data[6];
            // DateTime rejects a seconds value of 60, so the time is built with 0 seconds and one
            // second is added afterwards, rolling into the next minute.
            bool isOver = sec == 60;
            if (sec == 60)
            {
                sec = 0;
            }
            // Deci-seconds (0..9), passed on as milliseconds.
            byte fr = data[7];
            DateTime dt = new DateTime(day, month, date, hours, min, sec, fr * 100);
            if (isOver)
            {
                dt = dt.AddSeconds(1);
            }
            // Only the 11-octet form carries a UTC offset; with 8 octets the time is returned
            // unshifted.
            if (data.Length == 11)
            {
                // Byte 45 is ASCII '-'; any other direction byte counts as ahead of UTC.
                int sign = data[8] == 45 ? -1 : 1;
                byte hoursOffset = data[9];
                byte minOffset = data[10];
                // The offset is subtracted from the local time as given, so the result is converted
                // to UTC.
                dt = dt.AddHours(-sign * hoursOffset);
                // For direction '+' with 5 hours and 30 minutes, a local 10:00 becomes 04:30.
                dt = dt.AddMinutes(-sign * minOffset);
            }
            return dt;
        }
    }
}
