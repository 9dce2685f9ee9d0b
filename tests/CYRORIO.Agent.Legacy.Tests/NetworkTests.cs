using System.Net;
using System.Net.Sockets;
using System.Text;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Utils;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Legacy.Tests;

/// <summary>LAN discovery on loopback: the test is the peer agent whose ping answer reaches the agent's UDP port.
/// (Two agents in network namespaces and Wake-on-LAN broadcasts were run by hand: they leave loopback.)</summary>
[Collection(nameof(GroupTaskAgent))]
public class NetworkTests(GroupTaskAgent agent)
{
    [Fact]
    public void APeersPingAnswerIsSentToTheServerAMinuteAfterTheLastOne()
    {
        var answer = new UdpPingResultData { MacAddress = "0A0B0C0D0E0F" };
        RequestDataHelper.PrepareData(answer, Guid.Parse("0b7c4b1e-0000-4000-8000-000000000009"), false, "7", NullLogger.Instance);
        answer.Computer.HID = "peer-0000-4000-8000-000000000009";
        var packet = CryptoHelper.SimpleEncrypt(JsonConvert.SerializeObject(answer, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }), Services.Constants.NET_KEY);
        using (var udp = new UdpClient()) udp.Send(Encoding.UTF8.GetBytes(packet), new IPEndPoint(IPAddress.Loopback, 48678));

        GroupTaskAgent.WaitFor(() => agent.Get("/control/state").GetProperty("networks").GetArrayLength() > 0, 90);
        var peer = agent.Get("/control/state").GetProperty("networks")[0].GetProperty("Agents")[0];
        Assert.Equal(("peer-0000-4000-8000-000000000009", "0A0B0C0D0E0F"), (peer.GetProperty("HID").GetString(), peer.GetProperty("MacAddress").GetString()));
    }
}
