using System;
using System.Net;

namespace CYRORIO.Utils.Network.Helpers
{
    /// <summary>
    /// IPv4 addresses as numbers in network order, so that adding one steps the last octet.
    /// </summary>
    public static class IPEnumeration
    {
        public static long AddressToInt(this string ipv4)
        {
            var bytes = IPAddress.Parse(ipv4).GetAddressBytes();
            if (bytes.Length != 4) throw new ArgumentException($"{ipv4} is not an IPv4 address");
            return ((long)bytes[0] << 24) | ((long)bytes[1] << 16) | ((long)bytes[2] << 8) | bytes[3];
        }

        public static IPAddress IntToAddress(this long value)
        {
            if (value < 0 || value > uint.MaxValue) throw new IndexOutOfRangeException($"{value} is outside the IPv4 range");
            return new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }
    }
}
