using System.IO.Compression;
using System.Text.Json;
using CYRORIO.Agent.Detectors.Snmp;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Services;
using CYRORIO.Control.Models;
using CYRORIO.Utils.Network.Models;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace CYRORIO.Agent.Legacy.Tests;

/// <summary>Against Debian snmpd on 127.0.0.1:16161, community cyrorio-test (tests/CYRORIO.Network.Tests/snmpd.conf; CI starts it).</summary>
[Collection(nameof(GroupTaskAgent))]
public class SnmpTests(GroupTaskAgent agent)
{
    private const string Device = "cccccccc-0000-4000-8000-000000000001";
    private static readonly object Auth = new { Version = "V2", Community = "cyrorio-test" };
    private static string Json(object o) => JsonSerializer.Serialize(o);
    private static readonly object Devices = new[] { new Dictionary<string, object> { ["snmp_device_guid"] = Device, ["Endpoint"] = "127.0.0.1:16161", ["snmp_auth_data"] = Auth } };

    [Fact]
    public void SnmpCommandsFindAndReadSnmpdOnLoopbackAndReplyOnTheirChannels()
    {
        var range = new Dictionary<string, object> { ["start_address"] = "127.0.0.1", ["end_address"] = "127.0.0.1", ["Port"] = 16161, ["snmp_auth_data"] = Auth };
        agent.Invoke("ScanSnmpDevices", Json(new Dictionary<string, object> { ["search_guid"] = "dddddddd-0000-4000-8000-000000000001", ["Options"] = new[] { range }, ["TimeoutMs"] = 2000 }), "ScanSnmpDevices");
        agent.Invoke("LoginSnmpDevice", Json(new { Devices, TimeoutMs = 2000 }), "LoginSnmpDevice");
        agent.Invoke("GetSnmpDeviceState", Json(new { Devices, TimeoutMs = 2000 }), "GetSnmpDeviceState");
        agent.Invoke("GetSnmpDeviceInfo", Json(new { Devices, Oids = new[] { "1.3.6.1.2.1.1.5.0" }, TimeoutMs = 2000 }), "GetSnmpDeviceInfo");
        agent.Invoke("ScanIpAddresses", Json(new Dictionary<string, object> { ["Options"] = new[] { range }, ["TimeoutMs"] = 1000 }), "ScanIpAddresses");
        var oids = agent.Invoke("GetSnmpDeviceOids", Json(new Dictionary<string, object> { ["snmp_device_guid"] = Device, ["Endpoint"] = "127.0.0.1:16161", ["snmp_auth_data"] = Auth, ["Oids"] = new[] { "1.3.6.1.2.1.2.2.1.2#" } }));

        Assert.Contains("\"Error\":false", agent.Message("ScanSnmpDevices"));
        Assert.Contains("127.0.0.1:16161", agent.Message("LoginSnmpDevice"));
        Assert.Contains("\"Online\":true", agent.Message("GetSnmpDeviceState"));
        Assert.Contains("1.3.6.1.2.1.1.5.0", agent.Message("GetSnmpDeviceInfo"));
        Assert.Equal("[\"127.0.0.1\"]", agent.Message("ScanIpAddresses"));
        var registered = agent.Get("/control/jobs").GetProperty("snmpRegistrations")[0];
        Assert.Equal("127.0.0.1:16161", registered.GetProperty("Devices")[0].GetProperty("Endpoint").GetString());
        // the interface table (ifDescr) walked and zipped into the direct answer: "lo" is always there
        using var zip = new ZipArchive(new MemoryStream(oids.GetProperty("ZipData").GetBytesFromBase64()));
        Assert.Contains("\"Data\":\"lo\"", new StreamReader(zip.Entries[0].Open()).ReadToEnd());
    }

    [Fact]
    public void SnmpSettingsStartTheScannerWhoseDetectorsRaiseAlerts()
    {
        object Server(string guid, int port) => new { AuthData = new Dictionary<string, object> { ["snmp_device_guid"] = guid, ["snmp_device_type_id"] = 3, ["Endpoint"] = $"127.0.0.1:{port}", ["snmp_auth_data"] = Auth }, Name = "snmpd", Type = "Server" };
        object Alert(string name, string detector, string oids = "") => new Dictionary<string, object> { ["snmp_device_type_id"] = 3, ["Name"] = name, ["Title"] = name, ["Oids"] = oids, ["Detector"] = detector };
        agent.Post("/control/settings", new
        {
            ValidSnmpSettings = true,
            SnmpSettings = new { DeviceData = new[] { Server(Device, 16161), Server("cccccccc-0000-4000-8000-000000000002", 16162) }, Alerts = new[] { Alert("online", "Online"), Alert("offline", "Offline"), Alert("named", Json(new { Type = "Expression", Expressions = new[] { new { Expression = "exists", Value = "x" } } }), "1.3.6.1.2.1.1.5.0") } },
        });
        agent.Invoke("UpdateSettings", "{\"type\":\"All\"}");
        var scanner = (SnmpScannerService)agent.Services.GetRequiredService<ISnmpScannerService>();
        LiveAlertData[] first = [];
        GroupTaskAgent.WaitFor(() => (first = scanner.LastAlerts).Any(x => x.Type == "online"), 30);
        Assert.Equal(["online", "named", "offline"], first.Select(x => x.Type)); // the second has no snmpd on its port
        GroupTaskAgent.WaitFor(() => scanner.LastAlerts.Select(x => x.Type).SequenceEqual(["named"]), 30);
    }

    [Theory]
    [InlineData("exists", "vm", true)]
    [InlineData("exists", "", false)]
    [InlineData("missing", "", true)]
    [InlineData("missing", "vm", false)]
    public void ExistsAndMissingTestTheVariablesValue(string expression, string data, bool alert)
    {
        var detectData = JObject.FromObject(new { Expressions = new[] { new { Expression = expression, Value = "x" } } });
        var alerts = new SnmpExpressionDetector().Detect(detectData, "n", "t", new SnmpDeviceAuthData { Endpoint = "e" }, "title", null, new SnmpStateData { Online = true },
            "1.3.6.1.2.1.1.5.0", [new SnmpVariable { Id = "1.3.6.1.2.1.1.5.0", Data = data }]);
        Assert.Equal(alert, alerts.Any());
    }

    [Fact]
    public void NumberComparisonPassesOverVariablesHoldingText()
    {
        var detectData = JObject.FromObject(new { Expressions = new[] { new { Expression = "greaterthan", Value = "5" } } });
        var alerts = new SnmpExpressionDetector().Detect(detectData, "n", "t", new SnmpDeviceAuthData { Endpoint = "e" }, "title", null, new SnmpStateData { Online = true },
            "1.3.6.1.2.1.1.1.0,1.3.6.1.2.1.1.7.0", [new SnmpVariable { Id = "1.3.6.1.2.1.1.1.0", Data = "Linux vm" }, new SnmpVariable { Id = "1.3.6.1.2.1.1.7.0", Data = "72" }]);
        Assert.Single(alerts);
    }
}
