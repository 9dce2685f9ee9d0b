using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using CYRORIO.Agent.Common.Models;
using CYRORIO.Agent.Models.Commands;
using CYRORIO.TrayApp;

namespace CYRORIO.TrayApp.Tests;

public class TrayAppTests : IClassFixture<CYRORIO.Agent.Legacy.Tests.LegacyServerFixture>
{
    private readonly string _server;

    public TrayAppTests(CYRORIO.Agent.Legacy.Tests.LegacyServerFixture server) => _server = server.Url;

    [Fact]
    public async Task AgentNoticeOverUdpIsRaisedAsMessage()
    {
        CYRORIO.Agent.Legacy.Tests.MachineGate.Hold(); // the legacy agent's tests listen on the tray's port too
        using var listener = new NotifyService();
        var received = new TaskCompletionSource<NotifyMessageData>();
        listener.MessageReceived += (_, e) => received.TrySetResult(e.Message);
        listener.StartListen();

        // As the agent sends it (043 NotifyService.Notify).
        var bytes = Encoding.UTF8.GetBytes(new NotifyMessageData { Type = NotifyType.Warning, Title = "Disk", Detail = "C: 5% | free" }.Serialize());
        using var sender = new UdpClient();
        await sender.SendAsync(bytes, bytes.Length, "127.0.0.1", NotifyService.Port);

        var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((NotifyType.Warning, "Disk", "C: 5% | free"), (message.Type, message.Title, message.Detail));
    }

    [Theory]
    [InlineData("Error|title|detail")]
    [InlineData("Info|title only")]
    public void NoticeOfAnotherFormIsDropped(string text) => Assert.Null(NotifyService.Parse(text));

    [Fact]
    public async Task SendLogSwitchUploadsDiagnosticLogToServer()
    {
        // The tray's config folder beside the program, pointing it at the stand-in server.
        Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "config"));
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "config", "appsettings.json"),
            $"{{\"Settings\": {{\"ApiClientEndpoint\": \"{_server}\", \"OwnerId\": \"{Guid.NewGuid()}\"}}}}");
        Program.Init();

        // As the elevated self-restart passes it (ElevatedRestart.SendLog), through the tray's own switches.
        Assert.Equal(0, App.RunApplicationCode(new[] { "/SENDLOG", "user@example.com", "tray test", "True", "True" }, Program.BootLogger));

        using var http = new HttpClient();
        var state = await http.GetStringAsync(_server + "/control/state");
        Assert.Contains("<recepients>", state);
        Assert.Contains("tray test", state);
        Assert.DoesNotContain("\"fileData\":0", state);
    }
}
