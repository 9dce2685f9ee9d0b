/*
 * Sends a Wake-on-LAN magic packet for one MAC address through every non-loopback interface that
 * is up. The packet is built once and reused. For each interface it goes over IPv6 to the
 * all-nodes multicast group and over IPv4 to the limited broadcast address. Each send binds a new
 * UDP client to that interface's chosen source address, and the sends are awaited one after
 * another.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace CYRORIO.Agent.Commands;

public static class CommandWakeOnLan
{
    public static async Task ExecuteAsync(string macAddress)
    {
        var magicPacket = BuildMagicPacket(macAddress);

        var broadcastIpAddress = NetworkInterface
            .GetAllNetworkInterfaces()
            .Where(networkInterface => networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                       && networkInterface.OperationalStatus == OperationalStatus.Up)
            .ToArray();

        foreach (var networkInterface in broadcastIpAddress)
        {
            var properties = networkInterface.GetIPProperties();
            // IPv6 goes only from interfaces whose multicast list holds the matched address.
            using var multicastAddressInformation = properties.MulticastAddresses.GetEnumerator();

            while (multicastAddressInformation.MoveNext())
            {
                var multicastAddress = multicastAddressInformation.Current.Address;
                // The text form of a scoped IPv6 address carries its zone after '%', such as
                // "ff02::1%3". The prefix test therefore matches the interface's all-nodes group
                // whatever its zone index.
                switch (multicastAddress.ToString())
                {
                    case var ip when ip.StartsWith("ff02::1%", StringComparison.OrdinalIgnoreCase):
                        // Only global or unique-local IPv6 sources are used. If the interface has
                        // only link-local IPv6, it gets no IPv6 send.
                        var localAddress = properties.UnicastAddresses.FirstOrDefault(
                            ip => ip.Address.AddressFamily is AddressFamily.InterNetworkV6
                                  && !ip.Address.IsIPv6LinkLocal);

                        if (localAddress is not null)
                        {
                            await PerformPlatformWakeOnLan(localAddress.Address, multicastAddress, magicPacket);
                        }

                        break;
                }
            }

            // IPv4 (whose multicast list Linux does not give): from the first address that is not
            // self-assigned (169.254/16), to the broadcast address.
            var broadcastAddress = properties.UnicastAddresses.FirstOrDefault(
                ip => ip.Address.AddressFamily is AddressFamily.InterNetwork && !ip.Address.ToString().StartsWith("169.254."));

            if (broadcastAddress is not null)
            {
                await PerformPlatformWakeOnLan(broadcastAddress.Address, IPAddress.Broadcast, magicPacket);
            }
        }
    }

    #region Supply methods

    /// <summary>
    /// Separators ':' and '-' are removed before hex decoding. Convert.FromHexString throws on odd
    /// length or non-hex characters. A 6-byte MAC gives 6 + 16 × 6 = 102 bytes.
    /// </summary>
    private static byte[] BuildMagicPacket(string macAddress)
    {
        macAddress = Regex.Replace(macAddress, "[:-]", string.Empty);
        var macBytes = Convert.FromHexString(macAddress);

        var header = Enumerable.Repeat((byte)0xff, 6);
        var data = Enumerable.Repeat(macBytes, 16)
            .SelectMany(mb => mb)
            .ToArray();

        return header.Concat(data).ToArray();
    }

    #endregion
    
    private static async Task PerformPlatformWakeOnLan(IPAddress address,
        IPAddress gateway, byte[] magicPacket)
    {
        using var sender = new UdpClient(new IPEndPoint(address, 0)) { EnableBroadcast = true };
        // Port 9 is the UDP discard port that Wake-on-LAN listeners commonly accept.
        await sender.SendAsync(magicPacket, magicPacket.Length, new IPEndPoint(gateway, 9));
    }
}
