using System.Runtime.Caching;
using CYRORIO.DataProvider;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugin.Commands.Model;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CYRORIO.Plugin.Tests;

public class AsyncOperationTests
{
    private sealed class Storage : IPersistentStorage
    {
        public Guid StorageId { get; } = Guid.NewGuid();
        public T GetValueOrDefault<T>(string key) where T : class => null;
        public void SetValue<T>(string key, T value) where T : class { }
    }

    [Fact]
    public async Task A_second_operation_with_a_running_async_id_is_refused()
    {
        var command = new PluginCommand { Command = new Command("Install") { AsyncID = "Op-1" } };
        var tracker = new TrackAsyncOperationStatus(new LoggerWrapper(NullLogger.Instance), new MemoryCache("t"), new Storage(), command, TimeSpan.FromMinutes(1));
        var release = new TaskCompletionSource<object>();
        var first = tracker.CreateAdapter((_, _) => release.Task)(new Progress<string>(), default);

        await Assert.ThrowsAsync<InvalidOperationException>(() => tracker.CreateAdapter((_, _) => Task.FromResult<object>(1))(new Progress<string>(), default));
        release.SetResult("done");
        Assert.Equal("done", await first);
    }
}
