using System.Net;
using System.Net.Sockets;
using CYRORIO.Common.Snmp.Convertors.Snmp;
using CYRORIO.Utils.Network;
using CYRORIO.Utils.Network.Models;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Xunit;

namespace CYRORIO.Network.Tests;

/// <summary>Needs snmpd on SNMP_TEST_ENDPOINT (default 127.0.0.1:16161) with read community SNMP_TEST_COMMUNITY
/// (default cyrorio-test), started from tests/CYRORIO.Network.Tests/snmpd.conf.</summary>
public class NetworkAssistantTests
{
    private static readonly string Endpoint = Environment.GetEnvironmentVariable("SNMP_TEST_ENDPOINT") ?? "127.0.0.1:16161";
    private static readonly string Community = Environment.GetEnvironmentVariable("SNMP_TEST_COMMUNITY") ?? "cyrorio-test";
    private static readonly IPEndPoint Agent = IPEndPoint.Parse(Endpoint);

    private static SnmpAuthData Auth(VersionCode version = VersionCode.V2, string community = null) =>
        new() { Version = version, Community = community ?? Community };

    private static SnmpScanOptions Range(string community = null) => new()
    {
        StartAddress = $"{Agent.Address}", EndAddress = $"{Agent.Address}", Port = Agent.Port, SnmpAuthData = Auth(community: community)
    };

    [Fact]
    public void SnmpGet_returns_this_machines_name()
    {
        var vars = NetworkAssistant.SnmpGet(Endpoint, Auth(), new[] { Oids.SysName, Oids.SysUpTime });

        Assert.Equal(Dns.GetHostName(), vars.Single(x => x.Id == Oids.SysName).Data);
        Assert.True(TimeSpan.TryParse(vars.Single(x => x.Id == Oids.SysUpTime).Data, out _));
    }

    [Theory]
    [InlineData(VersionCode.V1)]
    [InlineData(VersionCode.V2)]
    public void SnmpWalk_reads_the_system_group(VersionCode version)
    {
        var vars = NetworkAssistant.SnmpWalk(Endpoint, Auth(version), "1.3.6.1.2.1.1", WalkMode.WithinSubtree, 2000);

        Assert.Contains(vars, x => x.Id == Oids.SysName && x.Data == Dns.GetHostName());
        Assert.All(vars, x => Assert.StartsWith("1.3.6.1.2.1.1.", x.Id));
    }

    [Fact]
    public async Task SnmpScanDevicesAsync_finds_the_agent_and_a_wrong_community_finds_nothing()
    {
        var devices = await NetworkAssistant.SnmpScanDevicesAsync(new[] { Range() }, timeoutMs: 2000);
        var wrong = await NetworkAssistant.SnmpScanDevicesAsync(new[] { Range("not-the-community") }, timeoutMs: 500);

        var device = Assert.Single(devices);
        Assert.Equal(Endpoint, device.Endpoint);
        Assert.Equal(Dns.GetHostName(), device.Name);
        Assert.NotNull(device.Description);
        Assert.NotNull(device.Uptime);
        Assert.Empty(wrong);
    }

    [Fact]
    public async Task A_silent_device_neither_holds_the_caller_nor_stops_the_others()
    {
        using var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var silentPort = ((IPEndPoint)silent.Client.LocalEndPoint!).Port;
        var scan = NetworkAssistant.SnmpScanDevicesAsync(new[] { new SnmpScanOptions { StartAddress = "127.0.0.1", EndAddress = "127.0.0.1", Port = silentPort, SnmpAuthData = Auth() } }, timeoutMs: 1000);
        var device = new SnmpDevice { Endpoint = Endpoint, DiscoveryOptions = new[] { Range() } };

        Assert.False(scan.IsCompleted);
        Assert.Empty(await scan);
        NetworkAssistant.SnmpExpandDevices(new[] { device, new SnmpDevice { Endpoint = $"127.0.0.1:{silentPort}", DiscoveryOptions = new[] { Range() } } }, new[] { Oids.SysName }, 500);
        Assert.Equal(Dns.GetHostName(), device.Name);
    }

    [Fact]
    public async Task SnmpDiscoveryDevicesAsync_finds_the_agent()
    {
        var options = new SnmpDiscoveryOptions { BroadcastEndpoint = Endpoint, SnmpAuthData = Auth() };

        var devices = await NetworkAssistant.SnmpDiscoveryDevicesAsync(new[] { options }, intervalMs: 1000);

        var device = Assert.Single(devices);
        Assert.Equal(Endpoint, device.Endpoint);
        Assert.Equal(Dns.GetHostName(), device.Name);
    }

    [Fact]
    public async Task PingRangeAsync_and_PingPort_answer_for_loopback()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;

        Assert.Equal(new[] { "127.0.0.1" }, await NetworkAssistant.PingRangeAsync("127.0.0.1", "127.0.0.1"));
        Assert.True(NetworkAssistant.PingPort("127.0.0.1", port, 1000, out _));
        listener.Stop();
        Assert.False(NetworkAssistant.PingPort("127.0.0.1", port, 1000, out _));
    }

    [Fact]
    public void GetErrors_decodes_printer_error_bits()
    {
        // hrPrinterDetectedErrorState as the agent sends it: an OCTET STRING, bits numbered from the top of the first octet.
        var bytes = new OctetString(new byte[] { 0xC0, 0x80 }).ToBytes();

        Assert.Equal(new[] { "NoPaper", "LowPaper", "InputTrayMissing" }.Order(), SnmpPrinterErrorsConvertor.GetErrors(bytes).Order());
    }
}
