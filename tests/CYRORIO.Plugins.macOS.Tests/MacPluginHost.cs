using System.Collections.Concurrent;
using System.Net.Http;
using System.Reflection;
using CYRORIO.Plugin.Manager.EventArgs;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugin.Manager.Models;
using CYRORIO.Plugin.Manager.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace CYRORIO.Plugins.macOS.Tests;

/// <summary>
/// The plugin host over the built macOS plugins, with the stand-in macOS tools first on PATH and
/// this test's own printers, services, updates, applications and crash report.
/// </summary>
// The macOS plugins keep no data in the host's storage, so none is given.
public sealed class MacPluginHost : IAsyncLifetime, ILoggerFactory, ILogger
{
    public const string Active = "{\"Roles\":[\"provider\"],\"Scopes\":[],\"ActiveCommand\":true}";
    public readonly ConcurrentQueue<PluginTaskCompletedEventArgs> Completed = new();
    public readonly ConcurrentQueue<CYRORIO.Plugin.Base.Models.ReportMessage> Reports = new();
    public PluginTaskService Service;
    public string Dir, Apps, CrashReport;
    private readonly CancellationTokenSource _cts = new();

    public async Task InitializeAsync()
    {
        // The legacy agent's tests load these plugins over the same update lists in another test process: the two take turns.
        CYRORIO.Agent.Legacy.Tests.MachineGate.Hold();
        string Meta(string key) => typeof(MacPluginHost).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;
        Dir = Directory.CreateTempSubdirectory("macos-").FullName;
        Apps = Path.Combine(Dir, "Applications");
        foreach (var (app, version) in new[] { ("Text Edit Plus", "2.4"), ("Old Viewer", "1.0") })
        {
            Directory.CreateDirectory(Path.Combine(Apps, app + ".app", "Contents"));
            File.WriteAllText(Path.Combine(Apps, app + ".app", "Contents", "Info.plist"),
                $"<dict>\n\t<key>CFBundleShortVersionString</key>\n\t<string>{version}</string>\n</dict>\n");
        }
        File.WriteAllText(Path.Combine(Dir, "printers.tsv"), "Front_Desk\tidle\nWarehouse_Labels\tstopped\n");
        File.WriteAllText(Path.Combine(Dir, "disks.tsv"), "/\tssd\tSATA\tFailing\n");
        File.WriteAllText(Path.Combine(Dir, "services.tsv"), "com.test.idler\tsleep 600\n");
        File.WriteAllText(Path.Combine(Dir, "updates.txt"), "Tools Update 3.1-31\tTools Update\t3.1\nBrowser 9.2-92\tBrowser\t9.2\nFonts 1.5-15\tFonts\t1.5\n");
        // The update lists the agent keeps from an earlier run would be answered first.
        File.Delete(CommonPaths.UpdatesAvailableFile);
        File.Delete(CommonPaths.UpdatesInstalledFile);
        CrashReport = Path.Combine(CommonPaths.CrashReportsDir, $"Finder-{Guid.NewGuid():N}.ips");
        File.WriteAllText(CrashReport, "{\"app_name\":\"Finder\",\"bug_type\":\"309\"}\n{\"exception\":\"EXC_BAD_ACCESS\"}\n");

        Environment.SetEnvironmentVariable("PATH", Meta("ToolsDir") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("MACOS_TOOLS_DATA", Dir);
        Environment.SetEnvironmentVariable("MACOS_TOOLS_STATE", Path.Combine(Dir, "state"));
        Environment.SetEnvironmentVariable("MACOS_TOOLS_APPLICATIONS", Apps);

        var http = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        Service = new PluginTaskService(null, http, this);
        Service.TaskCompleted += (_, e) => Completed.Enqueue(e);
        Service.ReportMessage += (_, e) => Reports.Enqueue(e.Message);
        Service.LoadPlugins("stage", Meta("PluginsDir"), "macOS", null, _cts.Token);
        Service.SetSettingValue("ReadOnly", "False");
        await Service.StartAsync();
        // Commands are refused until a provider has initialised: wait for every scheduled task's
        // first run, and run again those whose first run came too early.
        WaitFor(() => Completed.Select(e => e.PluginData.Name).Distinct().Count() == 7);
        foreach (var failed in Completed.GroupBy(e => e.PluginData.Name).Where(g => g.All(e => e.Error)))
            Service.Force(failed.Key);
        WaitFor(() => Completed.Where(e => !e.Error).Select(e => e.PluginData.Name).Distinct().Count() == 7);
    }

    public async Task DisposeAsync()
    {
        await Invoke("ServiceCmd", "Stop", "NAME", "com.test.idler");
        await Service.StopAsync();
        _cts.Cancel();
        File.Delete(CrashReport);
        Directory.Delete(Dir, true);
    }

    public Task<InvokeCommandResult> Invoke(string name, string id, params string[] parameters)
    {
        var list = string.Join(",", parameters.Chunk(2).Select(p => $"{{\"Name\":\"{p[0]}\",\"Value\":{System.Text.Json.JsonSerializer.Serialize(p[1])}}}"));
        return Service.InvokeCommandAsync(new InvokeCommandData(null, name, [$"{{\"Id\":\"{id}\",\"Parameters\":[{list}]}}", Active]));
    }

    public static void WaitFor(Func<bool> condition, int seconds = 60)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Thread.Sleep(200);
        }
    }

    public ILogger CreateLogger(string categoryName) => this;
    public void AddProvider(ILoggerProvider provider) { }
    public void Dispose() { }
    public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => false;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) { }
}

[CollectionDefinition("macOS plugins")]
public class MacPluginCollection : ICollectionFixture<MacPluginHost>
{
}
