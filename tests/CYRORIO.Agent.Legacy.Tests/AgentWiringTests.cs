using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using CYRORIO.Agent.Common.Helpers;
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

/// <summary>The agent's store across a restart: a new process starts with no stores loaded.</summary>
public class StoreTests
{
    [Fact]
    public void TheStoreIsReloadedFromItsFilesAtTheNextStart()
    {
        AppHelper.AppDataPath = Directory.CreateTempSubdirectory("cyrorio-store").FullName;
        var configuration = new ConfigurationBuilder().Build();
        IStorageManager Start()
        {
            var type = typeof(StorageManagerService);
            ((System.Collections.IDictionary)type.GetField("_storages", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Clear();
            type.GetField("_cleaned", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
            return Program.BuildServices(configuration).GetRequiredService<IStorageManager>();
        }
        var first = Start();
        first.SetData(first.GetDefaultStorageId(), "settings", "cached", false);
        var next = Start();
        Assert.True(next.TryGetData(next.GetDefaultStorageId(), "settings", out string data));
        Assert.Equal("cached", data);
    }
}
