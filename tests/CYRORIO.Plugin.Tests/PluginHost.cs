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

namespace CYRORIO.Plugin.Tests;

/// <summary>
/// The host service over a copy of the built plugins folder (hardware, Hyper-V and a broken
/// assembly), loaded and started once for the collection; the hardware schedule is set to 1 s.
/// </summary>
public sealed class PluginHost : IAsyncLifetime, ILoggerFactory, ILogger
{
    public readonly ConcurrentQueue<string> Lines = new();
    public readonly ConcurrentQueue<PluginTaskCompletedEventArgs> Completed = new();
    public readonly ConcurrentQueue<ReportMessage> Reports = new();
    public readonly MemoryStorage Storage = new();
    public PluginTaskService Service;
    private readonly CancellationTokenSource _cts = new();
    private string _dir;

    public async Task InitializeAsync()
    {
        var built = typeof(PluginHost).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "PluginsDir").Value;
        _dir = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
        foreach (var name in new[] { "CYRORIO.Plugin.Hardware", "CYRORIO.Plugin.HyperV" })
            foreach (var file in Directory.GetFiles(Path.Combine(built, name), "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(_dir, name, Path.GetRelativePath(Path.Combine(built, name), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        Directory.CreateDirectory(Path.Combine(_dir, "Broken"));
        File.WriteAllText(Path.Combine(_dir, "Broken", "Broken.dll"), "not an assembly");

        var http = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        Service = new PluginTaskService(Storage, http, this);
        Service.TaskCompleted += (_, e) => Completed.Enqueue(e);
        Service.ReportMessage += (_, e) => Reports.Enqueue(e.Message);
        Service.LoadPlugins("stage", _dir, null, new Dictionary<string, ScheduleTaskSettings> { ["hardware"] = new() { DelayTimeInSeconds = 1 } }, _cts.Token);
        await Service.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await Service.StopAsync();
        _cts.Cancel();
        Directory.Delete(_dir, true);
    }

    public static void WaitFor(Func<bool> condition, int seconds = 30)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Thread.Sleep(100);
        }
    }

    public ILogger CreateLogger(string categoryName) => this;
    public void AddProvider(ILoggerProvider provider) { }
    public void Dispose() { }
    public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
        Lines.Enqueue($"{logLevel} {formatter(state, exception)} {exception?.Message}");
}

public sealed class MemoryStorage : IStorageManager
{
    private readonly ConcurrentDictionary<(Guid, string), string> _data = new();
    private readonly Guid _default = Guid.NewGuid();

    public Guid CreateStorage(string storageKey) => _default;
    public bool TryGetStorage(string storageKey, out Guid dataValue) { dataValue = _default; return true; }
    public Guid GetDefaultStorageId() => _default;
    public bool DeleteStorage(Guid storageId) => true;
    public void SetData(Guid storageId, string dataKey, string data, bool temporary = true) => _data[(storageId, dataKey)] = data;
    public bool TryGetData(Guid storageId, string dataKey, out string value) => _data.TryGetValue((storageId, dataKey), out value);
    public bool DeleteData(Guid storageId, string dataKey) => _data.TryRemove((storageId, dataKey), out _);
}

[CollectionDefinition("plugins")]
public class PluginCollection : ICollectionFixture<PluginHost>
{
}
