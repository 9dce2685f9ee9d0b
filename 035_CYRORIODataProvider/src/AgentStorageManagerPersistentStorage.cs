/*
 * Implements IPersistentStorage on top of an IStorageManager. Each value is serialized to JSON and
 * stored under the manager's default storage ID. Keys are prefixed with a scope name so that keys
 * of different scopes stay apart. The scope is the given name or, when none is passed, the
 * namespace of the STORAGE_SCOPE_HINT type.
 */
namespace CYRORIO.DataProvider
{
    using CYRORIO.Plugin.Base.Interfaces;
    using CYRORIO.Plugin.Base.Wrappers;
    using CYRORIO.Utils;

    using System;

    public class AgentStorageManagerPersistentStorage<STORAGE_SCOPE_HINT> : IPersistentStorage
    {
        private readonly IStorageManager _storageManager;
        private readonly LoggerWrapper _logger;
        private readonly string? _scopeName;

        public AgentStorageManagerPersistentStorage(IStorageManager storageManager, LoggerWrapper logger, string? scopeName = null)
        {
            this._storageManager = storageManager;
            this._logger = logger;
            this._scopeName = scopeName ?? typeof(STORAGE_SCOPE_HINT).Namespace;
        }

        public Guid StorageId => this._storageManager.GetDefaultStorageId();

        public T GetValueOrDefault<T>(string key) where T : class
        {
            // A missing key yields default(T), which is null because of the class constraint.
            if (this._storageManager.TryGetData(StorageId, BuildStorageKey(key), out string? json))
                return JsonUtil.DeserializeObject<T>(json, true);
            return default(T);
        }

        public void SetValue<T>(string key, T value) where T : class
        {
            this._storageManager.SetData(StorageId, BuildStorageKey(key), JsonUtil.SerializeObject(value), true);
        }

        string BuildStorageKey(string dataKey)
        {
            // Example: scope "CYRORIO.DataProvider" and key "Foo" give "CYRORIO.DataProvider::Foo".
            return this._scopeName + "::" + dataKey;
        }
    }
}
