using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using CYRORIO.Agent.Services;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Plugin.Manager.Services;
using CYRORIO.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// The running agent loads the machine; the Socket.IO tests hand a command to the first agent their server lists.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYRORIO.Agent.Legacy.Tests;

/// <summary>The legacy agent as its Main wires it (Program.BuildServices, AgentServiceControl), against stubs/LegacyServer,
/// with the macOS runtime plugin from artifacts/plugins (its tools from stubs/macos-tools).</summary>
public sealed class AgentFixture : IDisposable
{
    public LegacyServerFixture Server { get; } = new();
    public ServiceProvider Services { get; }
    public string DataPath { get; } = Directory.CreateTempSubdirectory("cyrorio-agent").FullName;
    private readonly AgentServiceControl _control;

    public AgentFixture()
    {
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs", "LegacyServer"))) root = Path.GetDirectoryName(root)!;
        Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "macos-tools") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Post("/control/settings", new { ReadOnly = true, AllowPowerShell = false });
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Settings:ApiClientEndpoint"] = Server.Url, ["Settings:WorkerNodeEndpoint"] = Server.Url, ["Settings:SettingsServiceEndpoint"] = Server.Url,
            ["Settings:OwnerId"] = "0b7c4b1e-0000-4000-8000-000000000001", ["Settings:SELLARIOStageKey"] = "7",
            ["Settings:PluginsDirectory"] = Path.Combine(root, "artifacts", "plugins"),
            ["Buffer:InitialDelayInSeconds"] = "1", ["Buffer:DelayInSeconds"] = "2",
        }).Build();
        Common.Helpers.AppHelper.AppDataPath = DataPath;
        Services = Program.BuildServices(configuration);
        MachineGate.Hold();
        _control = new AgentServiceControl(Services, null, "macOS.Plugin.Runtime");
        Assert.True(_control.Start(null!));
        ((AgentService)Services.GetRequiredService<IAgentService>()).Started.Wait(TimeSpan.FromSeconds(60));
    }

    public JsonElement Post(string path, object body)
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };
        return http.PostAsJsonAsync(Server.Url + path, body).Result.Content.ReadFromJsonAsync<JsonElement>().Result;
    }

    public JsonElement State() => new HttpClient().GetFromJsonAsync<JsonElement>(Server.Url + "/control/state").Result;

    /// <summary>rm-invoke over Socket.IO; the agent's InvokeCommandResultData.</summary>
    public JsonElement Invoke(string method, params string[] args) => InvokeWhenConnected(() => Post("/rm-invoke", new { method, args }));

    /// <summary>Posts until the agent's Socket.IO connection is up (the stand-in answers "agent not connected" before).</summary>
    public static JsonElement InvokeWhenConnected(Func<JsonElement> post)
    {
        var response = post();
        for (var i = 0; i < 60 && response.TryGetProperty("ErrorText", out var e) && e.GetString() == "agent not connected"; i++, Thread.Sleep(500))
            response = post();
        return JsonDocument.Parse(response.GetProperty("result").GetString()!).RootElement;
    }

    public void Dispose()
    {
        _control.Stop(null!);
        Services.Dispose();
        Server.Dispose();
    }
}

public class AgentJobTests(AgentFixture agent) : IClassFixture<AgentFixture>
{
    [Fact]
    public void StartRegistersAndSettingsReachPluginsPauseContinue()
    {
        var state = agent.State();
        Assert.NotEqual(0, state.GetProperty("registrations").GetArrayLength());
        Assert.NotEqual(0, state.GetProperty("settingsRequests").GetArrayLength());
        var plugins = agent.Services.GetRequiredService<IPluginTaskService>();
        Assert.Equal(("True", "False"), (plugins.GetSettingValue("ReadOnly"), plugins.GetSettingValue("AllowPowerShell")));

        var service = agent.Services.GetRequiredService<IAgentService>();
        service.Pause(TimeSpan.FromMinutes(5));
        Assert.Equal("Pause", service.GetServiceInfo().ServiceState);
        service.Continue();
        Assert.Equal("Running", service.GetServiceInfo().ServiceState);
    }

    [Fact]
    public async Task PluginResultsReachTheUploadWhichTheLicenceRefuses()
    {
        for (var i = 0; i < 60 && agent.State().GetProperty("licenceChecks").GetArrayLength() == 0; i++) await Task.Delay(1000);
        var state = agent.State();
        Assert.Equal("7", state.GetProperty("licenceChecks")[0].GetProperty("stage").GetString());
        Assert.Equal(0, state.GetProperty("uploads").GetArrayLength());
    }

    [Fact]
    public void CommandsOverSocketIo()
    {
        Assert.Equal("Running", JsonDocument.Parse(agent.Invoke("GetServiceInfo").GetProperty("Result").GetString()!).RootElement.GetProperty("ServiceState").GetString());
        agent.Invoke("Pause", "00:05:00");
        agent.Invoke("Continue");

        using var tray = new UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 11012));
        agent.Invoke("NotifyMessage", "{\"Type\":1,\"Title\":\"T\",\"Detail\":\"D\"}");
        tray.Client.ReceiveTimeout = 10000;
        System.Net.IPEndPoint? from = null;
        Assert.Equal("Warning|T|D", System.Text.Encoding.UTF8.GetString(tray.Receive(ref from)));

        agent.Invoke("SetDebugMode", "true");
        Assert.True(File.Exists(Path.Combine(agent.DataPath, "debug.config")));
        agent.Invoke("DeleteDebugConfig");
        Assert.False(File.Exists(Path.Combine(agent.DataPath, "debug.config")));

        var settingsLoads = agent.State().GetProperty("settingsRequests").GetArrayLength();
        agent.Invoke("UpdateSettings", "{\"type\":\"Plugins\"}");
        agent.Invoke("UpdateSettings", "{\"type\":\"All\"}");
        Assert.True(agent.State().GetProperty("settingsRequests").GetArrayLength() > settingsLoads);
        agent.Invoke("ForceScheduleTasks", "");
        Assert.Equal(JsonValueKind.Array, agent.Invoke("GetAgentTasks", "[]").ValueKind);
        Assert.False(agent.Invoke("CancelAgentTasks", "[]").GetProperty("Error").GetBoolean());

        agent.Invoke("SendDiagnosticLog", "slow agent");
        Assert.Equal("slow agent", agent.State().GetProperty("reports")[0].GetProperty("Message").GetString());

        var plugin = agent.Invoke("RuntimeCmd");
        Assert.False(plugin.GetProperty("Error").GetBoolean());
        Assert.True(agent.Invoke("NoSuchCommand").GetProperty("Error").GetBoolean());

        // An encrypted command name and arguments are decrypted; the result goes back encrypted with the same key.
        var hid = MSP360Data.GetHid(true).ToUpper();
        string Encrypt(string text) => CryptoHelper.SimpleEncrypt(text, "4078D12A-01C2-4E24-9E51-16FBB9421E7C", hid);
        agent.Invoke(Encrypt("Pause"), Encrypt("00:05:00"));
        var info = agent.Invoke(Encrypt("GetServiceInfo")).GetProperty("Result").GetString()!;
        Assert.Contains("\"ServiceState\":\"Pause\"", CryptoHelper.SimpleDecrypt(info, "4078D12A-01C2-4E24-9E51-16FBB9421E7C", hid));
        agent.Invoke("Continue");
    }
}
