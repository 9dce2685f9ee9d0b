/*
 * Stores each value as a JSON file, one per key, under a root built from CommonPaths.StorageDir
 * and a key from the task context, in a subfolder named after the scope. A value write goes to a
 * temporary file in the same folder, which is then moved over the target. Value reads and writes
 * within one instance are serialized by a lock. The storage ID is a GUID kept in its own file and
 * regenerated if it cannot be parsed. The Obsolete attribute is set as an error, so any code that
 * references the class fails to compile.
 */
using System.Text.Json;
using System.Text;
using CYRORIO.Plugin.Base.Commands;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Utils;
using System;
using System.IO;
using IO = System.IO;
using Environ = System.Environment;
using CYRORIO.Plugins.CommonDefines;

namespace CYRORIO.DataProvider
{
    [Obsolete("Use AgentStorageManagerPersistentStorage instead", true)]
    public class AppDataPersistentJsonStorage<STORAGE_SCOPE_HINT> : IPersistentStorage
    {
        private readonly IPluginTaskContext _context;
        private readonly LoggerWrapper _logger;
        private readonly string _scopeName;
        private readonly object _guard = new();
        private readonly Encoding _contentEncoding = Encoding.UTF8;

        public AppDataPersistentJsonStorage(IPluginTaskContext context, LoggerWrapper logger, string scopeName = null)
        {
            _context = context;
            _logger = logger;
            _scopeName = scopeName ?? typeof(STORAGE_SCOPE_HINT).Namespace;
        }

        public Guid StorageId
        {
            get
            {
                // With no file yet, a new GUID is written; later reads return that file's GUID, so
                // the ID stays stable for as long as the file exists.
                var storageIdContent = CreateContentOnce(StorageIdFilePath, () => JsonSerializer.Serialize(Guid.NewGuid()));
                try
                {
                    return JsonSerializer.Deserialize<Guid>(storageIdContent);
                }
                catch (JsonException jsoex)
                {
                    // Unparsable content is deleted and replaced with a fresh GUID, which changes
                    // StorageId; a failure of the second parse is not caught.
                    _logger.LogError($"Renew {StorageIdFilePath} due to deserialization error ({jsoex.Message})");
                    File.Delete(StorageIdFilePath);
                    storageIdContent = CreateContentOnce(StorageIdFilePath, () => JsonSerializer.Serialize(Guid.NewGuid()));
                    return JsonSerializer.Deserialize<Guid>(storageIdContent);
                }
            }
        }

        public T GetValueOrDefault<T>(string key) where T : class
        {
            T value = default;
            try
            {
                lock (this._guard)
                {
                    // A missing file, or one deleted between the check and the read, leaves value
                    // null.
                    if (TryReadContentOfFile(GetStorageFilePath(key), out var json))
                    {
                        try
                        {
                            value = JsonUtil.DeserializeObject<T>(json);
                            _logger.LogDebug($"Loaded '{key}' value of type '{typeof(T).Name}'");
                        }
                        catch (JsonException jsonExc)
                        {
                            // Only JSON errors are handled here; anything else reaches the outer
                            // catch, which also returns null.
                            _logger.LogDebug($"Cannot load '{key}' value of type '{typeof(T).Name}' (deserialization failed: {jsonExc.Message})");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogWarning(exception, $"Cannot get '{key}' value of type '{typeof(T).Name}'");
                value = default;
            }

            return value;
        }

        public void SetValue<T>(string key, T value) where T : class
        {
            try
            {
                lock (this._guard)
                {
                    string filePath = GetStorageFilePath(key);
                    string directoryPath = Path.GetDirectoryName(filePath);
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }
                    // Writing a uniquely named temp file and then moving it with overwrite
                    // replaces the target in one step instead of rewriting it in place.
                    string tempFileName = Path.Combine(directoryPath, $"{Guid.NewGuid()}.temp");
                    var json = JsonUtil.SerializeObject(value);
                    File.WriteAllText(tempFileName, json, this._contentEncoding);
                    File.Move(tempFileName, filePath, true);
                    _logger.LogDebug($"Saved '{key}' value of type '{typeof(T).Name}'");
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, $"Cannot save '{key}' value of type '{typeof(T).Name}'");
                // Unlike reads, a failed write is rethrown after logging.
                throw;
            }
        }

        string StorageRootPath => Path.Combine(CommonPaths.StorageDir, _context.GetSellarioStageKey() ?? string.Empty);

        string StorageIdFilePath => Path.Combine(StorageRootPath,".storageid.json");

        string GetStorageFilePath(string key)
        {
            // Example: scope "A.B" and key "Foo" give root/A.B/Foo.json; the key is used as a path
            // segment as is.
            return Path.Combine(StorageRootPath, _scopeName, key + ".json");
        }

        /// <summary>
        /// Returns the existing content, or writes the factory's result to a temp file and moves it
        /// without overwrite. If another writer creates the file first, the move fails, the temp
        /// file is removed and that writer's content is returned.
        /// </summary>
        string CreateContentOnce(string destFileName, Func<string> contentFactory)
        {
            if (TryReadContentOfFile(destFileName, out var content))
            {
                return content;
            }

            if (!Directory.Exists(Path.GetDirectoryName(destFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destFileName));
            }

            string tempFileName = Path.Combine(Path.GetDirectoryName(destFileName), $"{Guid.NewGuid()}.temp");
            content = contentFactory() ?? string.Empty;
            File.WriteAllText(tempFileName, content, this._contentEncoding);

            try
            {
                File.Move(tempFileName, destFileName, false);
                return content;
            }
            catch(IO.IOException)
            {
                File.Delete(tempFileName);
                if(TryReadContentOfFile(destFileName, out content))
                {
                    return content;
                }
                // Reached only when the move failed and the target still cannot be read.
                throw new InvalidOperationException();
            }
        }

        bool TryReadContentOfFile(string path, out string content)
        {
            if (File.Exists(path))
            {
                try
                {
                    content = File.ReadAllText(path, this._contentEncoding);
                    return true;
                }
                catch(FileNotFoundException) { /*Deletion happen*/ }
            }
            content = string.Empty;
            return false;
        }
    }
}
