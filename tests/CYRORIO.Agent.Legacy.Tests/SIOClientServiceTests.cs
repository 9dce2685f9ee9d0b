using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using CYRORIO.Agent.SIO.Client;
using CYRORIO.Agent.SIO.Client.Interfaces;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRORIO.Agent.Legacy.Tests;

public class SIOClientServiceTests : IClassFixture<LegacyServerFixture>
{
    private readonly LegacyServerFixture _server;
    public SIOClientServiceTests(LegacyServerFixture server) => _server = server;

    /// <summary>Answers ExecuteCommand as "profile|method|args"; the method "Unknown" throws.</summary>
    public class Context : DispatchProxy
    {
        protected override object Invoke(MethodInfo m, object[] a) => (string)a[1] == "Unknown"
            ? throw new InvalidOperationException("Unknown command")
            : $"{a[0]}|{a[1]}|{string.Join(";", (string[])a[2])}";
    }

    private async Task<JsonElement> InvokeAsync(object body)
    {
        var hid = Guid.NewGuid().ToString();
        using var sio = new SIOClientService(DispatchProxy.Create<ICommandContext, Context>(), hid, NullLoggerFactory.Instance);
        var connected = new TaskCompletionSource();
        sio.Connected += (_, _) => connected.TrySetResult();
        sio.Connect(_server.Url, null);
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(20));
        using var http = new HttpClient();
        var request = JsonSerializer.SerializeToNode(body)!.AsObject();
        request["hardwareId"] = hid; // this test's client, not one a previous test closed
        var response = await http.PostAsJsonAsync(_server.Url + "/rm-invoke", request);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    [Fact]
    public async Task RmInvokeRunsTheCommandAndAnswers()
    {
        var r = await InvokeAsync(new { method = "GetServiceInfo", args = new object[] { "text", new { a = 1 } }, profiles = "p1" });
        Assert.Equal("p1|GetServiceInfo|text;{\"a\":1}", r.GetProperty("result").GetString());
        Assert.False(r.TryGetProperty("error", out _));
    }

    [Fact]
    public async Task FailingCommandAnswersWithError()
    {
        var r = await InvokeAsync(new { method = "Unknown", args = Array.Empty<string>() });
        Assert.True(r.GetProperty("error").GetBoolean());
        Assert.Equal("Unknown command", r.GetProperty("error_description").GetString());
        Assert.Equal(r.GetProperty("callId").GetString(), r.GetProperty("channel").GetString());
    }
}
