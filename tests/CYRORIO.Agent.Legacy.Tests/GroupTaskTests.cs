using System.Net.Http.Json;
using System.Text.Json;
using CYRORIO.Agent.Services;
using CYRORIO.Plugin.Base.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CYRORIO.Agent.Legacy.Tests;

/// <summary>The legacy agent as its Main wires it, against stubs/LegacyServer, with the macOS plugins, short group-task and
/// SNMP cadences and the group tasks of the settings put in before it starts (a start-up task runs only from the first
/// load); its log (Debug) goes to agent.log.</summary>
public sealed class GroupTaskAgent : IDisposable
{
    public const string Script = "11111111-0000-4000-8000-000000000001", OneTime = "aaaaaaaa-0000-4000-8000-000000000001", BadScript = "aaaaaaaa-0000-4000-8000-000000000006";
    public const string BashValue = "aaaaaaaa-0000-4000-8000-000000000007", BashFailure = "aaaaaaaa-0000-4000-8000-000000000008";
    public LegacyServerFixture Server { get; } = new();
    public ServiceProvider Services { get; }
    public string DataPath { get; } = Directory.CreateTempSubdirectory("cyrorio-group-task-agent").FullName;
    public string Out(string name) => Path.Combine(DataPath, name);
    private readonly AgentServiceControl _control;

    public GroupTaskAgent()
    {
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs", "macos-tools"))) root = Path.GetDirectoryName(root)!;
        Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "macos-tools") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Post("/control/scripts", new { guid = Script, Body = $"echo \"$1\" >> {Out("script.out")}\necho done $1" });
        foreach (var guid in new[] { "aaaaaaaa-0000-4000-8000-000000000004", BashValue, BashFailure })
            Post("/control/privatedata", new { guid, HidAccess = true, PrivateData = new { Roles = new[] { "provider" }, ActiveCommand = true, GroupTaskCommand = true } });
        string Bash(string script) => $"{{\"Id\":\"Script\",\"Parameters\":[{{\"Name\":\"SCRIPT\",\"Value\":\"{script}\"}}]}}";
        Post("/control/files", new { name = "setup.sh", text = $"echo \"$1\" >> {Out("install.out")}" });
        Post("/control/software", new { guid = "22222222-0000-4000-8000-000000000002", Path = Server.Url + "/files/setup.sh", FileName = "setup.sh", Command = "/bin/bash", Arguments = "%FILE% silent" });
        object Task(string guid, string type, int run, object extra) => new Dictionary<string, object?>(
            JsonSerializer.SerializeToElement(extra).EnumerateObject().Select(p => KeyValuePair.Create(p.Name, (object?)p.Value)))
            { ["GroupTaskGuid"] = guid, ["Type"] = type, ["RunType"] = run, ["EnableOffline"] = guid != OneTime, ["Name"] = type }; // the one-time task checks the server first
        var now = DateTime.Now;
        Post("/control/settings", new
        {
            ValidGroupTasks = true,
            GroupTasks = new[]
            {
                Task(OneTime, "RunScript", 2, new { ScheduleType = "OneTime", ScheduleData = new { DateTimeStart = now.AddSeconds(15).ToString("s") }, ScriptGuid = Script, Parameters = "onetime" }),
                Task("aaaaaaaa-0000-4000-8000-000000000002", "RunScript", 2, new { ScheduleType = "DailyEveryTime", ScheduleData = new { DateStart = now.ToString("yyyy-MM-ddT00:00:00"), TimeStart = "00:00:00", DayInterval = 1, TimeInterval = 1, TimeUnit = 1 }, ScriptGuid = Script, Parameters = "cron" }),
                Task("aaaaaaaa-0000-4000-8000-000000000004", "PluginCommand", 3, new { EventType = "CyrorioAgentStarted", PluginCommandId = "RuntimeCmd" }),
                Task("aaaaaaaa-0000-4000-8000-000000000005", "InstallSoftware", 1, new { SoftwareSourceGuid = "22222222-0000-4000-8000-000000000002" }),
                Task(BadScript, "RunScript", 1, new { ScriptGuid = "11111111-0000-4000-8000-00000000dead" }),
                Task(BashValue, "PluginCommand", 1, new { PluginCommandId = "BashCmd", Parameters = Bash("echo $((6*7))") }),
                Task(BashFailure, "PluginCommand", 1, new { PluginCommandId = "BashCmd", Parameters = Bash("echo no value >&2") }),
            },
        });
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Settings:ApiClientEndpoint"] = Server.Url, ["Settings:WorkerNodeEndpoint"] = Server.Url, ["Settings:SettingsServiceEndpoint"] = Server.Url,
            ["Settings:OwnerId"] = "0b7c4b1e-0000-4000-8000-000000000009", ["Settings:SELLARIOStageKey"] = "7",
            ["Settings:PluginsDirectory"] = Path.Combine(root, "artifacts", "plugins"),
            ["GroupTasks:InitialDelayInSeconds"] = "1", ["SnmpScanner:InitialDelayInSeconds"] = "1", ["SnmpScanner:DelayInSeconds"] = "2", ["App:AutoUpdate"] = "true",
        }).Build();
        Common.Helpers.AppHelper.AppDataPath = DataPath;
        Serilog.Log.Logger = new Serilog.LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(new LogFile(Out("agent.log"))).CreateLogger();
        Services = Program.BuildServices(configuration);
        MachineGate.Hold();
        _control = new AgentServiceControl(Services, null, "CYRORIO.macOS");
        Assert.True(_control.Start(null!));
        ((AgentService)Services.GetRequiredService<IAgentService>()).Started.Wait(TimeSpan.FromSeconds(60));
    }

    public JsonElement Post(string path, object body)
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };
        return http.PostAsJsonAsync(Server.Url + path, body, JsonSerializerOptions.Default).Result.Content.ReadFromJsonAsync<JsonElement>().Result;
    }

    public JsonElement Get(string path) => new HttpClient().GetFromJsonAsync<JsonElement>(Server.Url + path).Result;

    /// <summary>rm-invoke over Socket.IO on the given channel; the agent's InvokeCommandResultData.</summary>
    public JsonElement Invoke(string method, params string[] args) =>
        AgentFixture.InvokeWhenConnected(() => Post("/rm-invoke", new { method, args, channel = method }));

    /// <summary>The Data of the first message the agent posted to a channel, waiting for it.</summary>
    public string Message(string channel)
    {
        for (var i = 0; i < 60; i++, Thread.Sleep(500))
        {
            foreach (var m in Get("/control/state").GetProperty("messages").EnumerateArray())
                if (m.GetProperty("MessageId").GetString() == channel) return m.GetProperty("Data").GetString()!;
        }
        throw new TimeoutException(channel);
    }

    public static void WaitFor(Func<bool> done, int seconds = 90)
    {
        for (var i = 0; i < seconds * 2 && !done(); i++) Thread.Sleep(500);
        Assert.True(done());
    }

    public void Dispose()
    {
        _control.Stop(null!);
        Services.Dispose();
        Server.Dispose();
    }
}

/// <summary>The agent's log, for a failed test's reader.</summary>
public sealed class LogFile(string path) : Serilog.Core.ILogEventSink
{
    public void Emit(Serilog.Events.LogEvent e)
    {
        lock (this) File.AppendAllText(path, $"{e.Timestamp:HH:mm:ss} {e.Level} {e.RenderMessage()} {e.Exception}\n");
    }
}

[CollectionDefinition(nameof(GroupTaskAgent))]
public class GroupTaskAgentCollection : ICollectionFixture<GroupTaskAgent>;

[Collection(nameof(GroupTaskAgent))]
public class GroupTaskTests(GroupTaskAgent agent)
{
    private string Lines(string name) => File.Exists(agent.Out(name)) ? File.ReadAllText(agent.Out(name)) : "";

    [Fact]
    public void GroupTasksRunOnTheirSchedulesThroughEachHandlerAndByCommand()
    {
        // start-up plugin command (with its private data), every-minute and one-time scripts, manual software install
        GroupTaskAgent.WaitFor(() => Lines("script.out").Contains("onetime") && Lines("script.out").Contains("cron") && Lines("install.out") == "silent\n");
        var jobs = agent.Get("/control/jobs");
        Assert.Contains(jobs.GetProperty("privateDataRequests").EnumerateArray(), x => x.GetProperty("GroupTaskGuid").GetString() == "aaaaaaaa-0000-4000-8000-000000000004");
        Assert.Contains("setup.sh", jobs.GetProperty("downloads").EnumerateArray().Select(x => x.GetString()));

        agent.Invoke("ForceGroupTask", GroupTaskAgent.OneTime);
        Assert.Equal(2, Lines("script.out").Split('\n').Count(x => x == "onetime"));
        // the runs' reports go to the upload, which the licence check refuses
        GroupTaskAgent.WaitFor(() => agent.Get("/control/state").GetProperty("licenceChecks").GetArrayLength() > 0);
    }

    /// <summary>The last report of the task's first ended run, as the agent stored it.</summary>
    private JsonElement LastReport(string groupTaskGuid)
    {
        var storage = agent.Services.GetRequiredService<IStorageManager>();
        JsonElement Runs() => storage.TryGetData(storage.GetDefaultStorageId(), "GroupTasks", out string data)
            ? JsonDocument.Parse(data).RootElement.EnumerateArray().Single(x => x.GetProperty("Descriptor").GetProperty("GroupTaskGuid").GetString() == groupTaskGuid)
                .GetProperty("GroupTaskDataCollection")
            : default;
        GroupTaskAgent.WaitFor(() => Runs().ValueKind == JsonValueKind.Object && Runs().EnumerateObject().Any(r => r.Value.GetProperty("DateEnd").ValueKind != JsonValueKind.Null));
        return Runs().EnumerateObject().First().Value.GetProperty("Reports").EnumerateArray().Last();
    }

    [Fact]
    public void ARunWhoseScriptTheServerDoesNotKnowIsReportedFailed()
    {
        var last = LastReport(GroupTaskAgent.BadScript);
        Assert.Equal(3, last.GetProperty("State").GetInt32()); // TaskState.Failure
        Assert.Contains("unknown script", last.GetProperty("Error").GetString());
    }

    [Fact]
    public void APluginCommandRunStoresThePluginsFinalResult()
    {
        var value = LastReport(GroupTaskAgent.BashValue);
        Assert.Equal(4, value.GetProperty("State").GetInt32()); // TaskState.Success
        Assert.Equal("42", value.GetProperty("Result").GetString()!.Trim());
        Assert.Equal(3, LastReport(GroupTaskAgent.BashFailure).GetProperty("State").GetInt32());
    }
}
