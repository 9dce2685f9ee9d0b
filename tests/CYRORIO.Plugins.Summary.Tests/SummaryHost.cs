using System.Collections.Concurrent;
using System.Net.Http;
using System.Reflection;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Manager.EventArgs;
using CYRORIO.Plugin.Manager.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace CYRORIO.Plugins.Summary.Tests;

/// <summary>The host service over a copy of the built summary plugin, loaded and started once.</summary>
public sealed class SummaryHost : IAsyncLifetime, ILoggerFactory, ILogger
{
    public readonly ConcurrentQueue<string> Lines = new();
    public readonly ConcurrentQueue<PluginTaskCompletedEventArgs> Completed = new();
    public readonly ConcurrentQueue<ReportMessage> Reports = new();
    public PluginTaskService Service;
    private readonly CancellationTokenSource _cts = new();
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
        Service = new PluginTaskService(new CYRORIO.Plugin.Tests.MemoryStorage(), http, this);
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

    public ILogger CreateLogger(string categoryName) => this;
    public void AddProvider(ILoggerProvider provider) { }
    public void Dispose() { }
    public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
        Lines.Enqueue($"{logLevel} {formatter(state, exception)} {exception?.GetType().Name} {exception?.Message}");

}

[CollectionDefinition("summary")]
public class SummaryCollection : ICollectionFixture<SummaryHost>
{
}
