using System.Net;
using SELLARIO.Settings.Client;
using SELLARIO.Settings.Models.Exceptions;

namespace CYRORIO.Agent.Legacy.Tests;

public class SettingsServiceClientTests
{
    private class Handler(HttpStatusCode status, string body, List<string> urls) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            urls.Add($"{request.Method} {request.RequestUri}");
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
        }
    }

    private static readonly Guid Owner = Guid.Parse("0b7c4b1e-0000-4000-8000-000000000001");

    /// <summary>The agent's two settings loads: custom settings and the header alert profile.</summary>
    [Fact]
    public async Task AgentSettingsCallsUseThePublicRoutes()
    {
        var urls = new List<string>();
        var body = "{\"Body\":\"{\\\"enabled\\\":true}\",\"Md5\":\"m\",\"SettingsMetaData\":{\"Md5\":\"p\"}}";
        var client = new SettingsServiceClient(new HttpClient(new Handler(HttpStatusCode.OK, body, urls)), "http://127.0.0.1:1/", "7");

        var settings = await client.GetCustomSettingsAsync("cyrorio", "common", Owner, "HID1");
        var profile = await client.GetCyrorioHeaderAlertProfileAsync(Owner, "HID1");

        Assert.Equal("{\"enabled\":true}", settings.Body);
        Assert.Equal("p", profile.SettingsMetaData.Md5);
        Assert.Equal([$"GET http://127.0.0.1:1/api/custom/public/cyrorio/common/data?ownerId={Owner}&hid=HID1&sellarioStageKey=7",
            $"GET http://127.0.0.1:1/api/public/alertsettings/profile?ownerId={Owner}&hid=HID1&sellarioStageKey=7"], urls);
    }

    [Fact]
    public async Task ErrorStatusThrowsWithTheServiceError()
    {
        var body = "{\"Code\":42,\"Title\":\"Not found.\",\"Detail\":\"No settings\"}";
        var client = new SettingsServiceClient(new HttpClient(new Handler(HttpStatusCode.NotFound, body, new())), "http://127.0.0.1:1", "7");

        var e = await Assert.ThrowsAsync<SettingsClientException>(() => client.GetCustomSettingsAsync("cyrorio", "common", Owner, "HID1"));
        Assert.Equal((42, "Not found. No settings", HttpStatusCode.NotFound), (e.Code, e.Message, e.StatusCode));
    }
}
