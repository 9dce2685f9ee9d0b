// Stand-in for the ArpLookup package (not served by NuGet): looks an IPv4 address up in Linux's ARP table (/proc/net/arp).
using System.Net;
using System.Net.NetworkInformation;

namespace ArpLookup;

public static class Arp
{
    public static string ArpTablePath { get; } = "/proc/net/arp";

    /// <summary>The hardware address the ARP table holds for ip, or null when it holds none (as for loopback).</summary>
    public static PhysicalAddress Lookup(IPAddress ip)
    {
        // Columns: IP address, HW type, Flags, HW address, Mask, Device. Flags 0x0 marks an incomplete entry.
        var row = File.ReadLines(ArpTablePath).Skip(1)
            .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .FirstOrDefault(x => x.Length >= 4 && x[0] == ip.ToString() && x[2] != "0x0");
        return row is null ? null : PhysicalAddress.Parse(row[3].Replace(':', '-').ToUpperInvariant());
    }
}
