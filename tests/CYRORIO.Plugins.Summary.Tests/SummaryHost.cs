using System.Collections.Concurrent;
using System.Net.Http;
using System.Reflection;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Manager.EventArgs;
using CYRORIO.Plugin.Manager.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace CYRORIO.Plugins.Summary.Tests;

/// <summary>The host service over a copy of the built summary plugin, loaded and started once.</summary>
public sealed class SummaryHost : IAsyncLifetime, ILoggerFactory, ILogger, IStorageManager
{
    public readonly ConcurrentQueue<string> Lines = new();
    public readonly ConcurrentQueue<PluginTaskCompletedEventArgs> Completed = new();
    public readonly ConcurrentQueue<ReportMessage> Reports = new();
    public PluginTaskService Service;
    private readonly CancellationTokenSource _cts = new();
    private readonly Guid _storage = Guid.NewGuid();
    private string _dir;

    public async Task InitializeAsync()
    {
        var built = Path.Combine(typeof(SummaryHost).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "PluginsDir").Value, "CYRORIO.Plugin.Summary");
        _dir = Path.Combine(Path.GetTempPath(), "summary-plugins-" + Guid.NewGuid().ToString("N"));
        foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(_dir, "CYRORIO.Plugin.Summary", Path.GetRelativePath(built, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }

        var http = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        Service = new PluginTaskService(this, http, this);
        Service.TaskCompleted += (_, e) => Completed.Enqueue(e);
        Service.ReportMessage += (_, e) => Reports.Enqueue(e.Message);
        Service.SetSettingValue("ReadOnly", "False");
        Service.LoadPlugins("stage", _dir, null, null, _cts.Token);
        await Service.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await Service.StopAsync();
        _cts.Cancel();
        Directory.Delete(_dir, true);
    }

    public static void WaitFor(Func<bool> condition, int seconds = 60)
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
        Lines.Enqueue($"{logLevel} {formatter(state, exception)} {exception?.GetType().Name} {exception?.Message}");

    private readonly ConcurrentDictionary<(Guid, string), string> _data = new();
    public Guid CreateStorage(string storageKey) => _storage;
    public bool TryGetStorage(string storageKey, out Guid dataValue) { dataValue = _storage; return true; }
    public Guid GetDefaultStorageId() => _storage;
    public bool DeleteStorage(Guid storageId) => true;
    public void SetData(Guid storageId, string dataKey, string data, bool temporary = true) => _data[(storageId, dataKey)] = data;
    public bool TryGetData(Guid storageId, string dataKey, out string value) => _data.TryGetValue((storageId, dataKey), out value);
    public bool DeleteData(Guid storageId, string dataKey) => _data.TryRemove((storageId, dataKey), out _);
}

[CollectionDefinition("summary")]
public class SummaryCollection : ICollectionFixture<SummaryHost>
{
}
