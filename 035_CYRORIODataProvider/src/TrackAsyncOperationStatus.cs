/*
 * Wraps a command handler so that each run of an asynchronous command is tracked by its async ID.
 * CreateAdapter returns a delegate that registers a CommandExecutionStatusAdapter in the
 * MemoryCache and records the ID as the latest started operation. The delegate passes progress
 * into the status history as well as to the caller. It runs the payload under a token that either
 * the caller or TryCancel can cancel. When the payload ends, the final state is set, the cache
 * entry is stored again with an absolute expiry, and the status is saved for
 * GetLatestAsyncOperationStatus.
 */
namespace CYRORIO.DataProvider
{
    using CYRORIO.DataProvider.Services;
    using CYRORIO.DataProvider.Services.AsyncCall;
    using CYRORIO.Plugin.Base.Interfaces;
    using CYRORIO.Plugin.Base.Wrappers;

    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Caching;
    using System.Threading;

    public class TrackAsyncOperationStatus : IAsyncOperationExecutionStrategy, ICommandHandlerAdapterFactory
    {
        private readonly LoggerWrapper _logger;
        private readonly MemoryCache _cache;
        private readonly IPersistentStorage _persistentStorage;
        private readonly ICommand _command;
        private readonly string _lastAsyncOperationCacheKey;
        private readonly TimeSpan _evictionTimeout;
        public TrackAsyncOperationStatus(LoggerWrapper logger, MemoryCache cache, IPersistentStorage persistentStorage, ICommand command, TimeSpan evictionTimeout)
        {
            this._logger = logger;
            this._cache = cache;
            this._persistentStorage = persistentStorage;
            this._command = command;
            this._lastAsyncOperationCacheKey = "AsyncCommandStatusTracker::lastAsyncOperationId";
            this._evictionTimeout = evictionTimeout;
        }

        public CommandHandlerAsync CreateAdapter(CommandHandlerAsync payload)
        {
            this._logger.LogDebug($"Creating adapter by {GetType().Name}.");

            return async (progress, ct) =>
            {
                // This is the source that TryCancelAsyncOperation cancels through the adapter.
                var cts = new CancellationTokenSource();
                var history = new ConcurrentQueue<string>();
                var status = new CommandExecutionStatus {
                    Command = this._command.Command,
                    History = history,
                    Result = null,
                    State = CommandExecutionStatusState.Running
                };
                var tracker = new CommandExecutionStatusAdapter(status, cts);
                // Keys are lower-cased so lookups by async ID are case-insensitive;
                // AddOrGetExisting returns an item with a null value when the key was new, and the
                // existing item when it was already present.
                var addResult = this._cache.AddOrGetExisting(new CacheItem(this._command.Command.AsyncID.ToLowerInvariant(), tracker), new());
                // Only a new ID is recorded as the latest operation; a repeated async ID, even one
                // still cached from a finished run, throws before the payload starts.
                if (addResult.Value == null) {
                    // Both entries are added with a default policy, so the tracker stays cached
                    // until the finally block sets an expiry.
                    this._cache.Set(new CacheItem(this._lastAsyncOperationCacheKey, this._command.Command.AsyncID.ToLowerInvariant()), new());
                } else {
                    throw new InvalidOperationException();
                }               

                var customProgress = new ProgressLight<string>(x =>
                {
                    history.Enqueue(x);
                    progress.Report(x);
                });

                // Linking lets cancellation from either the caller's token or cts stop the
                // payload, which sees only linked.Token.
                using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, cts.Token);
                status.State = CommandExecutionStatusState.Running;
                try
                {
                    this._logger.LogDebug($"Adapter created by {GetType().Name} start payload executing.");
                    status.Result = await payload.Invoke(customProgress, linked.Token);
                    status.State = CommandExecutionStatusState.Succeeded;
                    return status.Result;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation from either source ends in the Cancelled state, and the
                    // exception is rethrown to the caller.
                    status.State = CommandExecutionStatusState.Cancelled;
                    throw;
                }
                catch (Exception ex)
                {
                    status.State = CommandExecutionStatusState.Failed;
                    // On failure, the exception message replaces the result.
                    status.Result = ex.Message;
                    throw;
                }
                finally
                {
                    // Storing the tracker again with an absolute expiry of now plus
                    // _evictionTimeout lets status queries and cancel calls find it for that long
                    // after completion.
                    this._cache.Set(this._command.Command.AsyncID.ToLowerInvariant(), tracker, DateTimeOffset.UtcNow + this._evictionTimeout);
                    // The status is saved in every outcome, including failure and cancellation.
                    this._persistentStorage.SetValue(AsyncCommandStatusTracker.LatestCompletedAsyncOperationStatusKeyName, status);
                }
            };
        }
    }
}
