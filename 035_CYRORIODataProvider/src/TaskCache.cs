/*
 * Shares in-flight and recent task results by key in a MemoryCache, so concurrent callers for one
 * key await a single lazy run. The first caller's entry is stored without expiry while it runs.
 * After success it is re-set with an absolute expiry, and after failure it is removed so the next
 * caller retries.
 */
using System;
using System.Runtime.Caching;
using System.Threading.Tasks;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.DataProvider;

public class TaskCache : ITaskCache, IDisposable
{
    private readonly MemoryCache _cache;

    public TaskCache(MemoryCache cache, LoggerWrapper logger)
    {
        _cache = cache;
        Logger = logger;
    }

    private LoggerWrapper Logger { get; }

    private CacheItemPolicy _defaultPolicy { get; } = new();

    public Task<T> AddOrGetExisting<T>(string key, Func<T> valueFactory, TimeSpan evictionTimeout)
    {
        // Sync factories run on the thread pool and then follow the async overload.
        return AddOrGetExisting<T>(key, () => Task.Factory.StartNew(valueFactory), evictionTimeout);
    }

    public async Task<T> AddOrGetExisting<T>(string key, Func<Task<T>> valueFactory, TimeSpan evictionTimeout)
    {
        var newAsyncLazyValue = new AsyncLazy<T>(valueFactory);

        // Returns null when the new entry was inserted, otherwise the existing entry. A losing
        // lazy is discarded without ever starting.
        var existingLazyValue = _cache.AddOrGetExisting(key, newAsyncLazyValue, _defaultPolicy);
        if (existingLazyValue != null)
        {
            Logger.LogDebug("TaskCache HIT with key: " + key + ".");
            return await (AsyncLazy<T>)existingLazyValue;
        }

        Logger.LogDebug("TaskCache MISS with key: " + key + ".");

        try
        {
            var result = await newAsyncLazyValue;
            // Example: with a timeout of zero the expiry is now, so the entry lives only while the
            // task runs.
            _cache.Set(key, newAsyncLazyValue, DateTimeOffset.UtcNow + evictionTimeout);
            return result;
        }
        catch (Exception)
        {
            // Callers already awaiting the failed lazy also get the exception. Removing the entry
            // lets later calls start fresh.
            _cache.Remove(key);
            throw;
        }
    }

    public void Dispose()
    {
        _cache.Dispose();
    }
}
