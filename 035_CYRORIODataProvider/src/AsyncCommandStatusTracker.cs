/*
 * Groups three plugin command handlers that report on asynchronous commands tracked by
 * TrackAsyncOperationStatus. Two of them look up a CommandExecutionStatusAdapter in a shared
 * MemoryCache by lower-cased async ID, either to return its live status or to ask it to cancel.
 * That cache also holds the most recent async ID under a fixed key. The third handler reads the
 * status last saved to IPersistentStorage under LatestCompletedAsyncOperationStatusKeyName rather
 * than using the cache.
 */
using System;
using System.Runtime.Caching;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.DataProvider.Services.AsyncCall;

namespace CYRORIO.DataProvider
{
    public static class AsyncCommandStatusTracker
    {
        /// <summary>
        /// TrackAsyncOperationStatus writes completed statuses under this key and
        /// GetLatestAsyncOperationStatus reads them back.
        /// </summary>
        public static string LatestCompletedAsyncOperationStatusKeyName = "LatestCompletedAsyncOperationStatus";

        public class GetCurrentAsyncOperationStatus : IPluginCommandHandler
        {
            private readonly System.Runtime.Caching.MemoryCache _cache;
            private readonly string _lastAsyncOperationCacheKey;

            public GetCurrentAsyncOperationStatus(System.Runtime.Caching.MemoryCache cache)
            {
                _cache = cache;
                // Must match the key TrackAsyncOperationStatus uses when it records the latest
                // started async ID.
                _lastAsyncOperationCacheKey = "AsyncCommandStatusTracker::lastAsyncOperationId";
            }

            [PluginCommand(nameof(GetCurrentAsyncOperationStatus), AsyncCallStrategy = typeof(ProhibitAsyncCallStrategy),
                Affect = SideEffect.None, Description = "TODO: Description")]
            public Task<CommandExecutionStatus> Execute(string asyncID = null)
            {
                CommandExecutionStatus status = null;
                // With no ID given, this falls back to the latest recorded ID, and to an empty
                // string if none is cached.
                asyncID ??= (_cache.Get(_lastAsyncOperationCacheKey) as string) ?? String.Empty;
                // Lower-casing matches how TrackAsyncOperationStatus stores trackers; an unknown
                // ID or an entry of another type gives a null status.
                CommandExecutionStatusAdapter tracker = _cache.GetCacheItem(asyncID.ToLowerInvariant())?.Value as CommandExecutionStatusAdapter;
                if (tracker is not null) {
                    status = tracker.Status;
                }
                return Task.FromResult(status);
            }
        }

        public class GetLatestAsyncOperationStatus : IPluginCommandHandler
        {
            private readonly IPersistentStorage _persistentStorage;

            public GetLatestAsyncOperationStatus(IPersistentStorage persistentStorage)
            {
                this._persistentStorage = persistentStorage;
            }

            [PluginCommand(nameof(GetLatestAsyncOperationStatus), AsyncCallStrategy = typeof(ProhibitAsyncCallStrategy),
                Affect = SideEffect.None, Description = $@"Returns the status of the last processed asynchronous command.
                                If the asynchronous command has not yet completed, NULL is returned; 
                                otherwise, an object of type CommandExecutionStatus is returned. 
                                The return value is saved to disk and is resistant to plugin restart.")]
            public Task<CommandExecutionStatus> Execute()
            {
                // Runs the storage read on a thread-pool thread; the result is null until a
                // tracked operation has finished and saved its status.
                return Task.Run(() => this._persistentStorage.GetValueOrDefault<CommandExecutionStatus>(LatestCompletedAsyncOperationStatusKeyName));
            }
        }

        public class TryCancelAsyncOperation : IPluginCommandHandler
        {
            private readonly System.Runtime.Caching.MemoryCache _cache;
            private readonly string _lastAsyncOperationCacheKey;

            public TryCancelAsyncOperation(System.Runtime.Caching.MemoryCache cache)
            {
                _cache = cache;
                _lastAsyncOperationCacheKey = "AsyncCommandStatusTracker::lastAsyncOperationId";
            }

            [PluginCommand(nameof(TryCancelAsyncOperation), AsyncCallStrategy = typeof(ProhibitAsyncCallStrategy),
                Affect = SideEffect.Active, Description = $@"Try cancel the specified asynchronous operation if
                                it's in CommandExecutionStatusState.Running state.
                Returns:
                    TRUE  - The operation is transitioned from in Running to Canceled state.
                    FALSE - The operation has already been canceled or unknown.")]
            public Task<bool> Execute([ID("asyncID", Description = "Identifier of asynchronous command processing, obtained when it was run")] string asyncID)
            {
                bool ret = false;
                // A null asyncID throws here, because ToLowerInvariant is called on it directly.
                CommandExecutionStatusAdapter tracker = _cache.GetCacheItem(asyncID.ToLowerInvariant())?.Value as CommandExecutionStatusAdapter;
                if (tracker is not null) {
                    // Returns false for an unknown ID; otherwise the adapter decides by whether
                    // the status is still Running.
                    ret = tracker.TryCancel();
                }
                return Task.FromResult(ret);
            }
        }
    }
}
