using System.Collections.Concurrent;
using System.Net.Http;
using System.Reflection;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Manager.EventArgs;
using CYRORIO.Plugin.Manager.Models;
using CYRORIO.Plugin.Manager.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;
using MemoryStorage = CYRORIO.Plugin.Tests.MemoryStorage;

namespace CYRORIO.Plugins.Windows.Tests;

/// <summary>
/// The plugin host service over a copy of the built Windows plugins (software, service, event log, printer),
/// with the winget stand-in first on PATH (as winget.exe, the name the software library runs) over a copy of its catalogue.
/// </summary>
public sealed class WindowsPluginHost : IAsyncLifetime, ILoggerFactory, ILogger
{
    public const string ActivePrivateData = "{\"Roles\":[\"provider\"],\"Scopes\":[],\"ActiveCommand\":true}";
    public readonly ConcurrentQueue<string> Lines = new();
    public readonly ConcurrentQueue<PluginTaskCompletedEventArgs> Completed = new();
    public readonly ConcurrentQueue<ReportChannelMessage> Reports = new();
    public PluginTaskService Service;
    public string Catalogue;
    private readonly CancellationTokenSource _cts = new();
    private string _dir;

    public async Task InitializeAsync()
    {
        string Meta(string key) => typeof(WindowsPluginHost).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;
        _dir = Path.Combine(Path.GetTempPath(), "winplugins-" + Guid.NewGuid().ToString("N"));
        foreach (var name in new[] { "CYRORIO.Plugin.Software", "CYRORIO.Plugin.Service", "CYRORIO.Plugin.EventLogNS", "CYRORIO.Plugin.Printer" })
        {
            var from = Path.Combine(Meta("PluginsDir"), name);
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(_dir, "plugins", name, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        // %ProgramW6432%\WindowsApps exists with no App Installer folder in it, so the library runs plain winget.exe from PATH.
        Environment.SetEnvironmentVariable("ProgramW6432", _dir);
        Directory.CreateDirectory(_dir + @"\WindowsApps");
        Directory.CreateDirectory(Path.Combine(_dir, "bin"));
        File.CreateSymbolicLink(Path.Combine(_dir, "bin", "winget.exe"), Path.Combine(Meta("WingetDir"), "winget"));
        Environment.SetEnvironmentVariable("PATH", Path.Combine(_dir, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Catalogue = Path.Combine(_dir, "catalogue.json");
        File.Copy(Path.Combine(Meta("WingetDir"), "catalogue.json"), Catalogue);
        Environment.SetEnvironmentVariable("WINGET_CATALOGUE", Catalogue);

        var http = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        Service = new PluginTaskService(new MemoryStorage(), http, this);
        Service.TaskCompleted += (_, e) => Completed.Enqueue(e);
        Service.ReportMessage += (_, e) => Reports.Enqueue(e.Message);
        Service.LoadPlugins("stage", Path.Combine(_dir, "plugins"), null, null, _cts.Token);
        await Service.StartAsync();
        Service.SetSettingValue("ReadOnly", "False");
    }

    public async Task DisposeAsync()
    {
        await Service.StopAsync();
        _cts.Cancel();
        Directory.Delete(_dir, true);
    }

    public Task<InvokeCommandResult> Invoke(string task, string id, params (string Name, string Value)[] parameters) => Invoke(task, id, null, parameters);

    public Task<InvokeCommandResult> Invoke(string task, string id, string asyncId, params (string Name, string Value)[] parameters) =>
        Service.InvokeCommandAsync(new InvokeCommandData(null, task, new[]
        {
            System.Text.Json.JsonSerializer.Serialize(new { Id = id, AsyncID = asyncId, Parameters = parameters.Select(p => new { p.Name, p.Value }) }),
            ActivePrivateData
        }));

    /// <summary>The first scheduled run of the task whose plugin data name passes the test.</summary>
    public PluginTaskCompletedEventArgs Scheduled(Func<string, bool> pluginName)
    {
        var end = DateTime.UtcNow.AddSeconds(60);
        while (!Completed.Any(e => pluginName(e.PluginData.Name) && e.GetParameter("STAT") != null))
        {
            Assert.True(DateTime.UtcNow < end, "no scheduled run");
            Thread.Sleep(100);
        }
        return Completed.First(e => pluginName(e.PluginData.Name) && e.GetParameter("STAT") != null);
    }

    public ILogger CreateLogger(string categoryName) => this;
    public void AddProvider(ILoggerProvider provider) { }
    public void Dispose() { }
    public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
        Lines.Enqueue($"{logLevel} {formatter(state, exception)} {exception?.Message}");
}

[CollectionDefinition("windows plugins")]
public class WindowsPluginCollection : ICollectionFixture<WindowsPluginHost>
{
}
