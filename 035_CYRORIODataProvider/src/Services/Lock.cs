/*
 * Named non-blocking locks. Each key, compared case-insensitively, gets its own single-slot
 * semaphore created on first use.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.DataProvider.Services;

public class Lock : ILock
{
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _name2LockMap = new(StringComparer.OrdinalIgnoreCase);

    public void Release(string lockKey)
    {
        // An unknown key does nothing. Releasing a key that is not held throws, since each
        // semaphore's maximum count is one.
        if (_name2LockMap.TryGetValue(lockKey, out var semaphore))
            semaphore.Release();
    }

    public async Task<bool> TryLock(string lockKey)
    {
        var semaphore = _name2LockMap.GetOrAdd(lockKey, _ => new SemaphoreSlim(1, 1));
        // A zero timeout returns false at once when the key is held, instead of waiting.
        return await semaphore.WaitAsync(0);
    }
}
