using System.Diagnostics;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Services;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Plugin.Base.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CYRORIO.Agent.Legacy.Tests;

/// <summary>The parts the running agent joins: plugin channel messages, plugin reports to the upload, the instance lock and
/// the tray icon setting.</summary>
[Collection(nameof(GroupTaskAgent))]
public class AgentWiringTests(GroupTaskAgent agent)
{
    private const string Permissions = "{\"Roles\":[\"provider\"],\"Scopes\":[],\"ActiveCommand\":true}";

    [Fact]
    public void AnAsyncPluginCommandsResultReachesItsChannelAndFreesThePluginsQueue()
    {
        foreach (var channel in new[] { "bash-1", "bash-2" })
        {
            var command = $"{{\"Id\":\"Script\",\"AsyncID\":\"{channel}\",\"Parameters\":[{{\"Name\":\"SCRIPT\",\"Value\":\"echo {channel} $((6*7))\"}}]}}";
            Assert.Contains($"AsyncID = {channel}", agent.Invoke("BashCmd", command, Permissions).GetProperty("Result").GetString());
            Assert.Contains($"{channel} 42", agent.Message(channel));
        }
    }

    [Fact]
    public void ThePrinterAndEventLogReportsReachTheUpload()
    {
        string Log() => File.ReadAllText(agent.Out("agent.log"));
        GroupTaskAgent.WaitFor(() => Log().Contains("#PerformAction => message.Len=") && Log().Contains(". type=printer") && Log().Contains(". type=eventtotal"));
    }

    [Fact]
    public void ASecondAgentExitsWhileTheFirstHoldsTheInstanceLock()
    {
        Assert.True(File.Exists(AppHelper.GetLockFilePath("default")));
        var start = new ProcessStartInfo("dotnet", $"\"{typeof(Program).Assembly.Location}\"") { RedirectStandardOutput = true };
        start.Environment["CYRORIO_Settings__AppDataPath"] = agent.Out("second");
        using var second = Process.Start(start)!;
        Assert.Contains("File is locked", second.StandardOutput.ReadToEnd());
        second.WaitForExit();
        Assert.Equal(1, second.ExitCode);
    }

    [Fact]
    public void TheServersHideTrayIconSettingWritesTheTraysFileAndNotifiesIt()
    {
        using var tray = new UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 11012));
        tray.Client.ReceiveTimeout = 30000;
        agent.Post("/control/settings", new { HideTrayIcon = true });
        agent.Invoke("UpdateSettings", "{\"type\":\"All\"}");
        System.Net.IPEndPoint? from = null;
        Assert.Equal("Info|checkhidetray|", System.Text.Encoding.UTF8.GetString(tray.Receive(ref from)));
        Assert.True(File.Exists(AppHelper.TraySettingsHidePath));
        agent.Post("/control/settings", new { HideTrayIcon = false });
        agent.Invoke("UpdateSettings", "{\"type\":\"All\"}");
        Assert.Equal("Info|checkhidetray|", System.Text.Encoding.UTF8.GetString(tray.Receive(ref from)));
        Assert.False(File.Exists(AppHelper.TraySettingsHidePath));
    }
}

/// <summary>The agent's store across a restart: a new process starts with no stores loaded, and so do the agents of the
/// tests that follow.</summary>
public class StoreTests : IDisposable
{
    private static void ForgetLoadedStores()
    {
        var type = typeof(StorageManagerService);
        ((System.Collections.IDictionary)type.GetField("_storages", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Clear();
        type.GetField("_cleaned", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
    }

    public void Dispose() => ForgetLoadedStores();

    [Fact]
    public void TheStoreIsReloadedFromItsFilesAtTheNextStart()
    {
        AppHelper.AppDataPath = Directory.CreateTempSubdirectory("cyrorio-store").FullName;
        var configuration = new ConfigurationBuilder().Build();
        IStorageManager Start()
        {
            ForgetLoadedStores();
            return Program.BuildServices(configuration).GetRequiredService<IStorageManager>();
        }
        var first = Start();
        first.SetData(first.GetDefaultStorageId(), "settings", "cached", false);
        var next = Start();
        Assert.True(next.TryGetData(next.GetDefaultStorageId(), "settings", out string data));
        Assert.Equal("cached", data);
    }

    [Fact]
    public void ARunOnceGroupTaskRunsOnceAcrossARestart()
    {
        using var server = new LegacyServerFixture();
        AppHelper.AppDataPath = Directory.CreateTempSubdirectory("cyrorio-run-once").FullName;
        var tokens = Path.Combine(AppHelper.AppDataPath, "tokens");
        using var http = new HttpClient();
        http.PostAsJsonAsync(server.Url + "/control/scripts", new { guid = GroupTaskAgent.Script, Body = $"echo $RANDOM >> {tokens}" }, JsonSerializerOptions.Default).Result.EnsureSuccessStatusCode();
        http.PostAsJsonAsync(server.Url + "/control/settings", new { ValidGroupTasks = true, GroupTasks = new[] { new
            { GroupTaskGuid = GroupTaskAgent.OneTime, Type = "RunScript", RunType = 1, EnableOffline = true, Name = "once", ScriptGuid = GroupTaskAgent.Script } } }, JsonSerializerOptions.Default).Result.EnsureSuccessStatusCode();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Settings:ApiClientEndpoint"] = server.Url, ["Settings:WorkerNodeEndpoint"] = server.Url, ["Settings:SettingsServiceEndpoint"] = server.Url,
            ["Settings:OwnerId"] = "0b7c4b1e-0000-4000-8000-000000000009", ["Settings:SELLARIOStageKey"] = "7",
            ["Settings:PluginsDirectory"] = AppHelper.AppDataPath, ["GroupTasks:InitialDelayInSeconds"] = "1",
        }).Build();
        for (var start = 0; start < 2; start++)
        {
            ForgetLoadedStores();
            using var services = Program.BuildServices(configuration);
            var storage = services.GetRequiredService<IStorageManager>();
            MachineGate.Hold();
            var control = new AgentServiceControl(services, null, "none");
            Assert.True(control.Start(null!));
            ((AgentService)services.GetRequiredService<IAgentService>()).Started.Wait(TimeSpan.FromSeconds(60));
            if (start == 0) GroupTaskAgent.WaitFor(() => storage.TryGetData(storage.GetDefaultStorageId(), "GroupTasks", out string data) && data.Contains("\"Completed\":true"), 60);
            else Thread.Sleep(5000); // the task would run 1 s after the settings at start
            control.Stop(null!);
        }
        Assert.Single(File.ReadAllLines(tokens));
    }
}
