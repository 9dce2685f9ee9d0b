using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Utils.Network.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Create an SNMP variable from the string form of a Lextm SharpSnmpLib.Variable object.
        /// </summary>
        public static SnmpVariable ParseSnmpVariable(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // The "#" marker aims the "Variable: " removal at the leading prefix. TrimStart drops
            // the marker if no prefix was there. For example, "Variable: Id: 1.3.6.1.2.1.1.5.0;
            // Data: host1" becomes "Id: 1.3.6.1.2.1.1.5.0; Data: host1".
            value = ("#" + value).Replace("#Variable: ", "").TrimStart('#');

            var vSplit = value.Split(';');

            // A ';' inside the data gives more than two parts, and the whole value is rejected.
            if (vSplit.Length != 2)
            {
                return null;
            }

            var idSplit = vSplit[0].Split(':');

            if (idSplit.Length != 2)
            {
                return null;
            }

            if (idSplit[0]?.Trim() != "Id")
            {
                return null;
            }

            var idVal = idSplit[1]?.Trim();
            string dataVal = null;
            var dataSplit = vSplit[1].Split(':');

            // With no ':' in the data part, Data stays null, but the variable is still returned.
            if (dataSplit.Length >= 2)
            {
                if (dataSplit[0]?.Trim() != "Data")
                {
                    return null;
                }

                // Rejoins on ':' so that colons inside the value, as in "1.02:03:04", survive.
                dataVal = string.Join(":", dataSplit.Skip(1).ToArray()).Trim();
            }

            return new SnmpVariable
            {
                Id = idVal,
                Data = dataVal
            };
        }

        /// <summary>
        /// This comes from https://raw.githubusercontent.com/dotnet/corefx/57286ee81bb5ffa6473eda42ddf479a104b9c76b/src/System.Net.Primitives/src/System/Net/IPEndPointParser.cs
        /// since this is not available in Standard 2.0.
        /// </summary>
        public static bool TryParseIPEndPoint(this ReadOnlySpan<char> s, out IPEndPoint result)
        {
            int addressLength = s.Length;  // If there's no port then send the entire string to the address parser
            int lastColonPos = s.LastIndexOf(':');

            // Look to see if this is an IPv6 address with a port.
            if (lastColonPos > 0)
            {
                if (s[lastColonPos - 1] == ']')
                {
                    addressLength = lastColonPos;
                }
                // Look to see if this is IPv4 with a port (IPv6 will have another colon)
                else if (s.Slice(0, lastColonPos).LastIndexOf(':') == -1)
                {
                    addressLength = lastColonPos;
                }
            }

            if (IPAddress.TryParse(s.Slice(0, addressLength).ToString(), out IPAddress address))
            {
                uint port = 0;
                // Without a port, the port is 0. NumberStyles.None rejects signs and spaces. A
                // port above 65535 fails, and so does an empty port after a trailing colon.
                if (addressLength == s.Length ||
                    (uint.TryParse(s.Slice(addressLength + 1).ToString(), NumberStyles.None, NumberFormatInfo.InvariantInfo, out port) && port <= IPEndPoint.MaxPort))
                {
                    result = new IPEndPoint(address, (int)port);
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// This comes from https://raw.githubusercontent.com/dotnet/corefx/57286ee81bb5ffa6473eda42ddf479a104b9c76b/src/System.Net.Primitives/src/System/Net/IPEndPointParser.cs
        /// since this is not available in Standard 2.0.
        /// </summary>
        public static IPEndPoint ParseIPEndPoint(this string s) =>
            s != null ? ParseIPEndPoint(s.AsSpan()) : throw new ArgumentNullException(nameof(s));

        /// <summary>
        /// This comes from https://raw.githubusercontent.com/dotnet/corefx/57286ee81bb5ffa6473eda42ddf479a104b9c76b/src/System.Net.Primitives/src/System/Net/IPEndPointParser.cs
        /// since this is not available in Standard 2.0.
        /// </summary>
        public static IPEndPoint ParseIPEndPoint(this ReadOnlySpan<char> s)
        {
            // Throws FormatException unless the text is an address with an optional port.
            if (TryParseIPEndPoint(s, out IPEndPoint result))
            {
                return result;
            }

            throw new FormatException("bad endpoint string");
        }
    }
}
