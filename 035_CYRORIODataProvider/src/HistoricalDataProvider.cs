/*
 * Keeps a stored snapshot of the last reported items and uses it to add deleted items to fresh
 * results. GetRetrospectiveResult merges the snapshot with the current data, so items present only
 * in the snapshot come back flagged DataDeleted, and returns the storage ID with them.
 * UpdateSnapshot later replaces the snapshot with serialized data, but only when given the current
 * storage ID and a timestamp no older than the stored one. Both methods hold one lock around their
 * storage reads and writes, and both log and rethrow errors.
 */
namespace CYRORIO.DataProvider
{
    using CYRORIO.Plugin.Base.Interfaces;
    using CYRORIO.Plugin.Base.Wrappers;
    using CYRORIO.Stat.Models.Interfaces;
    using CYRORIO.Utils;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    public class HistoricalDataProvider<T,K> : IHistoricalDataProvider
        where T : class, ISupportDataDeleted
        where K : struct, IEquatable<K>
    {
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        private class HistoricalDataSnapshot<S>
        {
            public DateTime? Timestamp { get; set; }
            public IReadOnlyCollection<S>? Data { get; set; }
        }

        private readonly IPersistentStorage _storage;
        private readonly LoggerWrapper _logger;
        private readonly Func<T,K> _keySelector; 
        /// <summary>
        /// All snapshots of this provider share one key, so any scoping comes from the
        /// IPersistentStorage instance.
        /// </summary>
        private readonly string _storageKey = "HistoricalDataSnapshot";
        private readonly object _guard = new();

        public HistoricalDataProvider(IPersistentStorage storage, LoggerWrapper logget, Func<T, K> keySelector)
        {
            this._storage = storage;
            this._logger = logget;
            this._keySelector = keySelector;
        }

        public async Task<(object? data, Guid guid)> GetRetrospectiveResult(IEnumerable<ISupportDataDeleted> data, CancellationToken ct)
        {
            // A null data argument is rejected before the lock is taken.
            if (data == null) throw new ArgumentNullException(nameof(data));

            try
            {
                HistoricalDataSnapshot<T>? snapshot = null;
                lock (this._guard)
                {
                    snapshot = this._storage.GetValueOrDefault<HistoricalDataSnapshot<T>>(_storageKey);
                    if (snapshot is null)
                    {
                        // On first use an empty snapshot is stored, so a later UpdateSnapshot
                        // finds a record to update instead of skipping.
                        snapshot = new()
                        {
                            Data = null,
                            Timestamp = null
                        };
                        this._storage.SetValue(_storageKey, snapshot);
                        this._logger.LogDebug($"Retrospective results: New storage initialized: (ID:{_storage.StorageId:B})");
                    }
                }

                // Until UpdateSnapshot has stored data, the input passes through unchanged, with
                // no deleted items.
                if (snapshot.Data is null)
                {
                    this._logger.LogDebug($"Retrospective results: Only up-to-date. No snapshot available for retrospective results");
                    return (data, _storage.StorageId);
                }

                // Merging runs outside the lock; an input item that is not a T makes the cast
                // throw, and the error is logged and rethrown.
                var merger = new RetrospectiveSnapshotMerger<T,K>(_keySelector);
                var mergedResult = merger.Merge(snapshot.Data, data.Cast<T>());

                // Keys of the items flagged deleted are joined with commas for the log, e.g.
                // "3,7".
                var deletedItemsKeys = string.Join(",", mergedResult.Where(x=> x.DataDeleted).Select(x=>$"{_keySelector(x)}"));
                if (!string.IsNullOrEmpty(deletedItemsKeys))
                {
                    this._logger.LogInformation($"Retrospective results: Deleted items found: (keys: {deletedItemsKeys})");
                }
                else
                {
                    this._logger.LogDebug($"Retrospective results: No deleted items found");
                }

                // The merged result holds the current items plus snapshot-only items, each with
                // DataDeleted set from the diff.
                return (mergedResult, _storage.StorageId);
            }
            catch (Exception exception)
            {
                _logger.LogWarning(exception, nameof(GetRetrospectiveResult));
                throw;
            }
        }

        public void UpdateSnapshot(Guid? storageGuid, DateTime timestamp, string data)
        {
            try
            {
                lock (this._guard)
                {
                    // A null storage ID, or one different from the current storage's, skips the
                    // update without an error.
                    if (storageGuid != _storage.StorageId)
                    {
                        _logger.LogWarning($"Snapshot update skipped (storage id mismatch: {storageGuid:B} ==> {_storage.StorageId:B}))");
                        return; //Note: Return on this state is not an issue.
                    }

                    var existedSnapshot = _storage.GetValueOrDefault<HistoricalDataSnapshot<T>>(_storageKey);
                    if (existedSnapshot is null)
                    {
                        //Note: The storage is probably broken; the logic should not just recreate the storage record and terminate successfully.
                        //      Ignoring this state potentially can break (lead to incorrect behaviour) the data provider 
                        //      or the owner of this provider.
                        _logger.LogWarning("Snapshot update skipped; The storage is damaged or removed;");
                        return;
                    }

                    // Equal timestamps still update; a stored null Timestamp makes this comparison
                    // false, so the first real update always proceeds.
                    if (existedSnapshot.Timestamp > timestamp)
                    {
                        _logger.LogDebug($"Snapshot update skipped (new timestamp:{timestamp:O} less than {existedSnapshot.Timestamp:O})");
                        return; //Note: Return on this state is not an issue.
                    }

                    // The data string is parsed as JSON into T items, and these replace the whole
                    // snapshot collection.
                    existedSnapshot.Data = JsonUtil.DeserializeObject<IReadOnlyCollection<T>>(data);
                    existedSnapshot.Timestamp = timestamp;
                    this._storage.SetValue(_storageKey, existedSnapshot);
                    _logger.LogDebug($"Snapshot updated (storage id:{_storage.StorageId:B}; timestamp:{existedSnapshot.Timestamp:O})");
                }
            }
            catch (Exception exception)
            {
                _logger.LogWarning(exception, $"Cannot update snapshot.");
                throw;
            }
        }
    }
}
