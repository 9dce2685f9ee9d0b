/*
 * WMI and network helpers that read OS details, adapter addresses and product identity for the
 * host report. Host.GetHostInfo calls GetOsInfoDetails and GetNetworkInfo. ReadNetworkInterface
 * reads addresses through NetworkInterface instead of WMI, and GetComputerSystemProduct joins the
 * product properties into one string. Each method builds its own query or interface list and
 * returns a new object, so calls share no state. Errors go to the Error method of the Common base,
 * which is built from the caller's Common.
 */
using System;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using WMIHelper;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using System.Net.Sockets;

namespace CYRORIO.Plugins.Shared.Host
{
    public class HostHelper : Common
    {
        public HostHelper(Common common) : base (common) { }
        /// <summary>
        /// Uses only the first Win32_OperatingSystem row and breaks after it. If reading the boot
        /// time fails, Osname is already set but LastBoot and SystemUptime keep their defaults.
        /// </summary>
        public HostOperationSystemInfo GetOsInfoDetails()
        {
            HostOperationSystemInfo osInfo = new HostOperationSystemInfo();
            ObjectQuery query = new ObjectQuery("SELECT * From Win32_OperatingSystem");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection collection = searcher.Get())
            {
                if (collection == null)
                {
                    return osInfo;
                }


                foreach (ManagementObject obj in collection)
                {
                    if (obj == null)
                    {
                        return osInfo;
                    }

                    using (obj)
                    {
                        osInfo.Osname = WmiHelper.GetPropertyStr(obj, "Caption");
                        try
                        {
                            // LastBootUpTime comes as a CIM datetime string, and
                            // ManagementDateTimeConverter turns it into a DateTime.
                            osInfo.LastBoot = ManagementDateTimeConverter.ToDateTime(obj["LastBootUpTime"].ToString());
                            // Uptime comes from Environment.TickCount64, the milliseconds since
                            // the system started, not from the WMI boot time. The two values come
                            // from different sources.
                            osInfo.SystemUptime = TimeSpan.FromMilliseconds(Environment.TickCount64);
                            break;
                        }
                        catch (Exception ex)
                        {
                            base.Error(ex);
                            break;
                        }
                    }
                }

                return osInfo;
            }
        }

        public NetworkInfo GetNetworkInfo()
        {
            NetworkInfo network = new NetworkInfo();

            // Only IP-enabled adapters are queried, so adapters that are disabled or have no IP
            // stack are never seen.
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection collection = searcher.Get())
            {
                if (collection == null)
                {
                    return network;
                }


                // Each field keeps the first non-empty value found across adapters, and each field
                // is checked on its own. The IPv4 address, IPv6 address and MAC can therefore come
                // from different adapters.
                foreach (ManagementObject obj in collection)
                {
                    try
                    {
                        // If an adapter's IPAddress is null, FirstOrDefault throws. The catch logs
                        // it and skips the rest of that adapter, including its MAC.
                        string[] ips = (string[])WmiHelper.GetProperty(obj, "IPAddress");
                        if (string.IsNullOrEmpty(network.Ip4Address))
                        {
                            network.Ip4Address = ips.FirstOrDefault(s => s.Contains('.'));
                        }
                        if (string.IsNullOrEmpty(network.Ip6Address))
                        {
                            network.Ip6Address = ips.FirstOrDefault(s => s.Contains(':'));
                        }

                        string mac = (string)WmiHelper.GetProperty(obj, "MACAddress");
                        if (string.IsNullOrEmpty(network.MacAddress))
                        {
                            network.MacAddress = mac;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Error(ex);
                    }
                }
            }

            return network;
        }

        /// <summary>
        /// Returns the addresses of the first Ethernet interface only. It returns null when there
        /// are no interfaces or none is Ethernet.
        /// </summary>
        public NetworkInfo ReadNetworkInterface()
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (networkInterfaces == null || networkInterfaces.Length < 1)
            {
                return null;
            }

            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                StringBuilder stringBuilder = new StringBuilder();
                IPAddress iPAddress = null;
                IPAddress iPAddress2 = null;
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    byte[] addressBytes = networkInterface.GetPhysicalAddress().GetAddressBytes();
                    // Formats the MAC as two-digit upper-case hex pairs joined by dashes. For
                    // example, bytes 0x00 0x1A 0x2B become "00-1A-2B".
                    for (int i = 0; i < addressBytes.Length; i++)
                    {
                        stringBuilder.Append(addressBytes[i].ToString("X2"));
                        if (i != addressBytes.Length - 1)
                        {
                            stringBuilder.Append("-");
                        }
                    }

                    IPInterfaceProperties iPProperties = networkInterface.GetIPProperties();
                    if (networkInterface.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        // The first unicast address of each family is taken. If the interface
                        // supports the family but has no such address, the field stays null.
                        iPAddress = iPProperties.UnicastAddresses
                            .Where((UnicastIPAddressInformation ip) => ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            .Select((UnicastIPAddressInformation ip) => ip.Address)
                            .FirstOrDefault();
                    }

                    if (networkInterface.Supports(NetworkInterfaceComponent.IPv6))
                    {
                        iPAddress2 = iPProperties.UnicastAddresses
                            .Where((UnicastIPAddressInformation ip) => ip.Address.AddressFamily == AddressFamily.InterNetworkV6)
                            .Select((UnicastIPAddressInformation ip) => ip.Address)
                            .FirstOrDefault();
                    }

                    return new NetworkInfo()
                    {
                        Ip4Address = iPAddress?.ToString(),
                        Ip6Address = iPAddress2?.ToString(),
                        MacAddress = stringBuilder?.ToString()
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one text from the first non-null Win32_ComputerSystemProduct row. It starts from
        /// Caption and adds each of the other properties after a space, unless the text already
        /// contains it, ignoring case. A Description equal to the Caption is not repeated. It
        /// returns null when there are no rows.
        /// </summary>
        public string GetComputerSystemProduct()
        {
            ObjectQuery query = new ObjectQuery("SELECT * From Win32_ComputerSystemProduct");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection collection = searcher.Get())
            {
                foreach (ManagementObject obj in collection)
                {
                    if (obj == null)
                    {
                        continue;
                    }

                    string vendor = WmiHelper.GetPropertyStr(obj, "Caption");
                    string desc = WmiHelper.GetPropertyStr(obj, "Description");
                    if (!vendor.Contains(desc, StringComparison.InvariantCultureIgnoreCase))
                    {
                        vendor = vendor + " " + desc;
                    }
                    string idNum = WmiHelper.GetPropertyStr(obj, "IdentifyingNumber");
                    if (!vendor.Contains(idNum, StringComparison.InvariantCultureIgnoreCase))
                    {
                        vendor = vendor + " " + idNum;
                    }
                    string name = WmiHelper.GetPropertyStr(obj, "Name");
                    if (!vendor.Contains(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        vendor = vendor + " " + name;
                    }
                    string skuNum = WmiHelper.GetPropertyStr(obj, "SKUNumber");
                    if (!vendor.Contains(skuNum, StringComparison.InvariantCultureIgnoreCase))
                    {
                        vendor = vendor + " " + skuNum;
                    }
                    string ven = WmiHelper.GetPropertyStr(obj, "Vendor");
                    if (!vendor.Contains(ven, StringComparison.InvariantCultureIgnoreCase))
                    {
                        vendor = vendor + " " + ven;
                    }
                    string ver = WmiHelper.GetPropertyStr(obj, "Version");
                    if (!vendor.Contains(ver, StringComparison.InvariantCultureIgnoreCase))
                    {
                        vendor = vendor + " " + ver;
                    }
                    string uuid = WmiHelper.GetPropertyStr(obj, "UUID");
                    if (!vendor.Contains(uuid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        vendor = vendor + " " + uuid;
                    }

                    return vendor;
                }

                return null;
            }
        }
    }

    /// <summary>
    /// A plain holder for the three values GetOsInfoDetails fills. GetHostInfo copies them into
    /// HostInfo.
    /// </summary>
    public class HostOperationSystemInfo
    {
        public string Osname { get; set; }
        public DateTime LastBoot { get; set; }
        public TimeSpan SystemUptime { get; set; }
    }
}
