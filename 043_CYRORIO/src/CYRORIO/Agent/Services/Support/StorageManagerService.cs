/*
 * Keeps named key/value storages, each a StorageContainer backed by a file in an app-data folder
 * named after the upper-cased hardware id. The container map is static, shared by every instance,
 * and each read or change of it happens under a lock on the map itself. The first constructor
 * loads the files once, newest first, deleting cleaned, duplicate-key or unreadable containers;
 * the static _cleaned flag makes later instances skip loading. Callers create or look up a storage
 * by key to get its Guid, then read and write plain strings or JSON-serialized values by that
 * Guid.
 */
using System.Collections.Concurrent;
using System.IO;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Agent.Services.Support
{
    public sealed class StorageManagerService : IStorageManager
    {
        private const string DefaultStorageKey = "#default";

        /// <summary>
        /// Keyed by storage key; the Guid is only stored inside each container, so lookups by Guid
        /// scan the values.
        /// </summary>
        private static readonly Dictionary<string, StorageContainer> _storages = new Dictionary<string, StorageContainer>();

        private readonly ILogger<StorageManagerService> _logger;
        private readonly string _storageFolder;

        /// <summary>
        /// Set after the first load attempt even if it failed, so the folder is read at most once
        /// per process.
        /// </summary>
        private static bool _cleaned;

        public StorageManagerService(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory?.CreateLogger<StorageManagerService>();

            // Upper-casing keeps one folder per hardware id regardless of how its letters are
            // cased.
            string hid = MSP360Data.GetHid().ToUpper();

            if (string.IsNullOrWhiteSpace(hid))
            {
                throw new Exception(Resources.GknPzX);
            }

            _storageFolder = AppHelper.CombineAppDataPath(Constant.aAQ0tY, hid);

            LoadStorage();
        }

        public Guid CreateStorage(string storageKey)
        {
            var storage = CreateStorageContainer(storageKey);

            return storage.StorageId;
        }

        public bool TryGetStorage(string storageKey, out Guid storageId)
        {
            // Guid.Empty stands for "not found", since GetStorage returns null instead of throwing
            // here.
            storageId = GetStorage(storageKey, false)?.StorageId ?? Guid.Empty;

            return storageId != Guid.Empty;
        }

        /// <summary>
        /// Returns false for an unknown id; the file is deleted before the map entry is removed, so
        /// if DeleteContainer throws, the entry stays.
        /// </summary>
        public bool DeleteStorage(Guid storageId)
        {
            var existsContainer = GetStorage(storageId, false);

            if (existsContainer == null)
            {
                return false;
            }

            existsContainer.DeleteContainer();

            lock (_storages)
            {
                _storages.Remove(existsContainer.StorageKey);
            }

            return true;
        }

        /// <summary>
        /// An unknown storageId throws FileNotFoundException from GetStorage.
        /// </summary>
        public void SetData(Guid storageId, string dataKey, string data, bool temporary = true) =>
            GetStorage(storageId).SetData(dataKey, data, temporary);

        public void SetData<T>(Guid storageId, string dataKey, T data, bool temporary = true)
        {
            var container = GetStorage(storageId);

            // Newtonsoft serialization; a null value is stored as the JSON text null.
            string json = JsonConvert.SerializeObject(data);
            container.SetData(dataKey, json, temporary);
        }


        public bool TryGetData(Guid storageId, string dataKey, out string data)
        {
            bool result = GetStorage(storageId).TryGetData(dataKey, out StorageContainer.StorageData storageData);

            data = storageData?.Data;

            return result;
        }

        public bool TryGetData<T>(Guid storageId, string dataKey, out T data)
        {
            // data stays default on every false return, whether the key is missing or its JSON
            // cannot be read into T.
            data = default;

            if (!GetStorage(storageId).TryGetData(dataKey, out StorageContainer.StorageData storageData))
            {
                return false;
            }

            try
            {
                data = JsonConvert.DeserializeObject<T>(storageData?.Data);

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        public bool DeleteData(Guid storageId, string dataKey)
        {
            // Returns false for a missing key; an unknown storageId still throws.
            return GetStorage(storageId).TryDeleteData(dataKey, out var _);
        }

        public Guid GetDefaultStorageId()
        {
            if (!TryGetStorage(Constant.BYQ18D, out Guid storageId))
            {
                storageId = CreateStorage(Constant.BYQ18D);
            }

            return storageId;
        }

        /// <summary>
        /// Static so it can run without an instance; every container is cleaned while the lock is
        /// held.
        /// </summary>
        public static void CleanData()
        {
            lock (_storages)
            {
                foreach (var container in _storages)
                {
                    container.Value.CleanData();
                }
            }
        }

        private void LoadStorage()
        {
            lock (_storages)
            {
                if (_cleaned)
                {
                    return;
                }

                try
                {
                    if (!Directory.Exists(_storageFolder))
                    {
                        Directory.CreateDirectory(_storageFolder);
                    }

                    // Newest first, so when two files share a key the most recently written one
                    // wins: files for key x written at 10:00 and 09:00 keep the 10:00 one and
                    // delete the 09:00 one.
                    var files = Directory.GetFiles(_storageFolder, Constant.nyqc4e)
                        .OrderByDescending(File.GetLastWriteTimeUtc)
                        .ToArray();

                    foreach (string path in files)
                    {
                        StorageContainer container = null;

                        try
                        {
                            container = new StorageContainer(path);
                            container.LoadContainer();

                            // Containers marked cleaned are removed from disk, not loaded.
                            if (container.Cleaned)
                            {
                                DeleteStorageContainer(container);
                                continue;
                            }

                            if (_storages.ContainsKey(container.StorageKey))
                            {
                                DeleteStorageContainer(container);
                                continue;
                            }

                            _storages.Add(container.StorageKey, container);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                            // If the StorageContainer constructor threw, container is still null
                            // and its file is left in place.
                            DeleteStorageContainer(container);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Folder-level failures are logged and loading ends with the containers read
                    // so far.
                    _logger.Error(ex);
                }

                _cleaned = true;
            }
        }

        private StorageContainer CreateStorageContainer(string storageKey)
        {
            lock (_storages)
            {
                return AddStorageContainer(storageKey);
            }
        }

        private static StorageContainer GetStorage(string storageKey, bool checkExists = true)
        {
            lock (_storages)
            {
                return FindStorage(storageKey, checkExists);
            }
        }

        private static StorageContainer GetStorage(Guid storageId, bool checkExists = true)
        {
            lock (_storages)
            {
                return FindStorage(storageId, checkExists);
            }
        }

        private static StorageContainer FindStorage(string storageKey, bool checkExists = true)
        {
            // FirstOrDefault yields a KeyValuePair whose Key is null when nothing matches, which
            // is how a miss is detected; with checkExists false the null Value is returned.
            var collection = _storages.FirstOrDefault(p => p.Key == storageKey);

            if (checkExists && collection.Key == null)
            {
                throw new FileNotFoundException($"{Resources.GknQCx}{storageKey}{Resources.Gkt6oJ}");
            }

            return collection.Value;
        }

        private static StorageContainer FindStorage(Guid storageId, bool checkExists = true)
        {
            // Linear scan over the containers, because the map is keyed by storage key, not Guid.
            var collection = _storages.FirstOrDefault(p => p.Value.StorageId == storageId);

            if (checkExists && collection.Key == null)
            {
                throw new FileNotFoundException($"{Resources.GknPz5}{storageId}{Resources.Gkt6oJ}");
            }

            return collection.Value;
        }

        private StorageContainer AddStorageContainer(string storageKey)
        {
            var collection = _storages.FirstOrDefault(p => p.Key == storageKey);
            if (collection.Key != null)
            {
                // Duplicate keys are rejected instead of replacing the existing container.
                throw new Exception($"{Resources.GknQCx}{storageKey}{Resources.Gkt3X7}");
            }

            var storageId = Guid.NewGuid();
            StorageContainer container;
            container = new StorageContainer(Path.Combine(_storageFolder, $"{storageId}{Constant.cU2iXV}"), storageKey, storageId);

            // The container file is written before the map entry is added, so a failed save leaves
            // nothing registered.
            container.SaveContainer(false);
            _storages[storageKey] = container;

            return container;
        }

        private void DeleteStorageContainer(StorageContainer storageContainer)
        {
            try
            {
                // Errors are logged and swallowed so one bad file does not stop loading the rest.
                storageContainer?.DeleteContainer();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
