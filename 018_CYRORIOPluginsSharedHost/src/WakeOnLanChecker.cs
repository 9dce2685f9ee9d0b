/*
 * Checks through WMI whether any enabled Ethernet adapter is allowed to wake the computer, and
 * sends Wake-on-LAN magic packets over UDP multicast. Scan lists the adapters in ROOT\cimv2 and
 * asks ChekActiveParameter to look up each qualifying adapter's power settings in ROOT\WMI,
 * matching on the PNP device ID. Scan stores its outcome in WakeOnLanEnable and WakeOnLanMacs,
 * which the next Scan overwrites. WakeOnLan builds one packet from a MAC string and passes it to
 * SendWakeOnLan once for each interface where a usable multicast and source address pair is found.
 */
using CYRORIO.Root;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace CYRORIO.Plugins.Shared.Host
{
    public class WakeOnLanChecker : Common
    {
        public Boolean WakeOnLanEnable { get; private set; }
        public List<string> WakeOnLanMacs { get; private set; } = new List<string>();

        public WakeOnLanChecker(Common parent) : base(parent)
        {

        }
        /// <summary>
        /// Retrieve all the macaddresses for a given wired network device 
        /// </summary>
        public Boolean Scan()
        {
            // Becomes true as soon as one adapter passes both power checks, even when that adapter
            // reports no MAC address.
            Boolean retVal = false;

            try
            {
                // Each scan starts from an empty list, so MACs from an earlier call don't carry
                // over. If an exception stops the loop, the list keeps the MACs found before it.
                WakeOnLanMacs.Clear();

                var nameSpacePath = "\\\\.\\ROOT\\cimv2";
                var class_name = "Win32_NetworkAdapter";
                var networkAdapters = new ManagementClass(nameSpacePath + ":" + class_name);
                var pnpDeviceID = string.Empty;
                var macAddress = string.Empty;

                foreach (var networkAdapter in networkAdapters.GetInstances())
                {
                    Information("");

                    Information($"Adapter type ID == {networkAdapter["adaptertypeid"]}; Net enabled == {networkAdapter["netenabled"]}; PNP Device ID == {networkAdapter["pnpdeviceid"]}; MAC == {networkAdapter["macaddress"]}");

                    // In Win32_NetworkAdapter an AdapterTypeId of 0 means Ethernet 802.3. Only
                    // enabled adapters with a PNP device ID go on, because that ID is the key for
                    // the ROOT\WMI lookups.
                    if (networkAdapter["adaptertypeid"] != null && (ushort)networkAdapter["adaptertypeid"] == 0 &&
                        networkAdapter["netenabled"] != null && (Boolean)networkAdapter["netenabled"] &&
                        networkAdapter["pnpdeviceid"] != null)
                    {
                        pnpDeviceID = (string)networkAdapter["pnpdeviceid"];

                        Boolean deviceEnable = ChekActiveParameter("\\\\.\\ROOT\\WMI", "MSPower_DeviceEnable", pnpDeviceID);
                        Boolean deviceWakeEnable = ChekActiveParameter("\\\\.\\ROOT\\WMI", "MSPower_DeviceWakeEnable", pnpDeviceID);
                        // This value is only logged and doesn't affect the result.
                        Boolean wakeOnMagickPacketOnly = ChekActiveParameter("\\\\.\\ROOT\\WMI", "MSNdis_DeviceWakeOnMagicPacketOnly", pnpDeviceID);


                        Information($"Device Enable == {deviceEnable}");
                        Information($"Device Wake Enable == {deviceWakeEnable}");
                        Information($"Device Wake On Magic Packet Only == {wakeOnMagickPacketOnly}");

                        // Both the device's power management and its permission to wake the system
                        // must be active for it to count.
                        if (deviceEnable && deviceWakeEnable)
                        {
                            if (networkAdapter["macaddress"] != null)
                            {
                                macAddress = (string)networkAdapter["macaddress"];
                                WakeOnLanMacs.Add(macAddress);
                            }

                            retVal = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Error(e);
            }

            // Set after the catch, so a scan that throws still records whatever was found before
            // the failure.
            WakeOnLanEnable = retVal;

            Information($"{NL}{NL}WAKE ON LAN == {WakeOnLanEnable}{NL}");

            return WakeOnLanEnable;
        }
        /// <summary>
        /// Retrieve the active parameter for a given device
        /// </summary>
        /// <param name="nameSpacePath">WMI name space path</param>
        /// <param name="className">WMI class name</param>
        /// <param name="pnpDeviceID">Device ID</param>
        public Boolean ChekActiveParameter(string nameSpacePath, string className, string pnpDeviceID)
        {
            try
            {
                // Every instance of the class is read on each call. The matching is done here in
                // the loop rather than by a WMI query.
                var managementClass = new ManagementClass(nameSpacePath + ":" + className);

                foreach (var mo in managementClass.GetInstances())
                {
                    // A match is a case-insensitive substring test of the PNP ID within
                    // InstanceName, and the Active flag must be true. The first such instance
                    // returns true. No match, or any exception, gives false.
                    if (mo["instancename"] != null &&
                        ((string)mo["instancename"]).Contains(pnpDeviceID, StringComparison.InvariantCultureIgnoreCase) &&
                        mo["active"] != null && (Boolean)mo["active"])
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Error(e);
            }

            return false;
        }
        /// <summary>
        /// The Magic Packet is sent to the all-nodes multicast address of each active interface
        /// </summary>
        public void WakeOnLan(string macAddress)
        {
            var magicPacket = BuildMagicPacket(macAddress);

            // Loopback and interfaces that are not up are skipped. Each remaining interface gets
            // at most one send because of the breaks below.
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces().Where(n =>
                                                                   n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                                                   n.OperationalStatus == OperationalStatus.Up))
            {
                var iPInterfaceProperties = networkInterface.GetIPProperties();

                foreach (MulticastIPAddressInformation multicastIPAddress in iPInterfaceProperties.MulticastAddresses)
                {
                    var multicastIpAddress = multicastIPAddress.Address;
                    // The IPv6 all-nodes address carries a scope suffix, so only the prefix is
                    // compared.
                    if (multicastIpAddress.ToString().StartsWith("ff02::1%", StringComparison.OrdinalIgnoreCase)) // ff02::1%24  
                    {
                        var ipv6UnicastAddress = iPInterfaceProperties.UnicastAddresses.Where(u => u.Address.AddressFamily == AddressFamily.InterNetworkV6 && !u.Address.IsIPv6LinkLocal).FirstOrDefault();
                        // With no global IPv6 source address, scanning moves on to the interface's
                        // next multicast address instead of to the next interface.
                        if (ipv6UnicastAddress is null)
                            continue;

                        SendWakeOnLan(ipv6UnicastAddress.Address, multicastIpAddress, magicPacket);
                        break;
                    }
                    else if (multicastIpAddress.ToString().Equals("224.0.0.1"))
                    {
                        // Takes the interface's first IPv4 address, but only when automatic
                        // private addressing is not active on the interface.
                        var ipv4UnicastAddress = iPInterfaceProperties.UnicastAddresses.Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork &&
                                                   !iPInterfaceProperties.GetIPv4Properties().IsAutomaticPrivateAddressingActive).FirstOrDefault();
                        if (ipv4UnicastAddress is not null)
                        {
                            SendWakeOnLan(ipv4UnicastAddress.Address, multicastIpAddress, magicPacket);
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// MagicPacket: is a broadcast frame containing anywhere within its payload 6 bytes 
        /// of all 255 (FF FF FF FF FF FF in hexadecimal), followed by sixteen repetitions 
        /// of the target computer's 48-bit MAC address, for a total of 102 bytes.
        /// </summary>
        private static byte[] BuildMagicPacket(string macAddress)
        {
            // Strips colon, space and hyphen separators, so "00-1A-2B-3C-4D-5E" becomes
            // "001A2B3C4D5E". The loop then parses pairs of hex digits; for i = 1 it reads "1A",
            // which gives 0x1A (26). A string shorter than 12 digits makes Substring throw, and a
            // non-hex pair makes Convert throw. Neither is caught, so WakeOnLan fails with the
            // exception.
            macAddress = Regex.Replace(macAddress, "[: -]", "");
            var target = new byte[6];
            for (var i = 0; i < 6; i++)
            {
                target[i] = Convert.ToByte(macAddress.Substring(i * 2, 2), 16);
            }
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    for (var c = 0; c < 6; c++)
                    {
                        writer.Write((byte)0xFF);
                    }
                    // 6 bytes of 0xFF plus 16 × 6 MAC bytes gives the 102-byte packet.
                    for (var c = 0; c < 16; c++)
                    {
                        writer.Write(target);
                    }
                }
                // Disposing the writer closes the stream, but MemoryStream.ToArray still works on
                // a closed stream.
                return stream.ToArray();
            }
        }
        /// <summary>
        /// Send a message to a multicast address (IPv4 or IPv6)
        /// </summary>
        public void SendWakeOnLan(IPAddress localIpAddress, IPAddress multicastIpAddress, byte[] magicPacket)
        {
            // Binding to the chosen local address with port 0 lets the OS pick a free port, and
            // the datagram leaves from that address. The packet goes to UDP port 9, the discard
            // port commonly used for Wake-on-LAN.
            using (var udpClient = new UdpClient(new IPEndPoint(localIpAddress, 0)))
            {
                udpClient.Send(magicPacket, magicPacket.Length, multicastIpAddress.ToString(), 9);
            }
        }
    }
}
