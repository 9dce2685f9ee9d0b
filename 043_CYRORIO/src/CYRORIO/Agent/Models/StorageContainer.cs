/*
 * Holds string key-value records in memory and mirrors them to a SQLite file whose keys and values
 * are encrypted with the upper-cased GetHid(true) string. Each record carries Stored, Modified and
 * Deleted flags. SetData and the delete methods change the in-memory record and then call
 * SaveContainer, which inserts, updates or deletes rows by those flags. LoadContainer reads every
 * row back without writing anything. Two locks divide the work, one for the record map and one for
 * the database file; when both are held, the data lock comes first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using CYRORIO.Utils;
using CYRORIO.Utils.Constants;
using CYRORIO.Utils.Helpers;

#nullable enable
namespace CYRORIO.Agent.Models
{
    public class StorageContainer
    {
        /// <summary>
        /// Reserved keys for the container's own metadata, stored as ordinary records alongside the
        /// user data.
        /// </summary>
        private const string StorageKeyKey = ".meta#storage_key";
        private const string StorageIdKey = ".meta#storage_id";
        private const string CleanedKey = ".meta#cleaned";
        private readonly object _fileLocker = new();
        private readonly object _dataLocker = new object();
        private readonly SqliteFactory _sqliteFactory = (SqliteFactory)DbProviderFactories.GetFactory(ThreadSafeConstants.SqliteProviderKey);
        /// <summary>
        /// Used as the encryption key for every key and value written to or read from the database.
        /// </summary>
        private readonly string _sqlite = MSP360Data.GetHid(true).ToUpper();
        private string? _filePath;
        private string? _storageKey;
        private Guid _storageId;
        private bool _cleaned;

        public StorageContainer(string filePath)
        {
            FilePath = filePath;
            Data = new ();
        }

        public StorageContainer(string filePath, string? storageKey, Guid storageId) : this(filePath)
        {
            StorageKey = storageKey;
            StorageId = storageId;
        }

        public string? FilePath { get => _filePath; private set => _filePath = value; }

        public string? StorageKey { get => _storageKey; private set => _storageKey = value; }

        public Guid StorageId { get => _storageId; private set => _storageId = value; }

        public bool Cleaned { get => _cleaned; private set => _cleaned = value; }

        /// <summary>
        /// The in-memory record map; records marked Deleted stay here until a save removes them,
        /// and TryGetData hides them until then.
        /// </summary>
        public readonly ConcurrentDictionary<string, StorageData> Data;

        public void LoadContainer()
        {
            // Data lock first, then file lock, the same order as the set and delete paths, which
            // hold the data lock while their save takes the file lock.
            lock (_dataLocker)
            lock (_fileLocker)
            {
                // Opening may create the file and insert the storage key and id records from the
                // constructor; the loop then reads them back unchanged.
                using var connection = GetConnection();

                foreach (var record in LoadData(connection))
                {
                    // Load mode marks each record as already stored and unmodified and skips
                    // saving, so loading writes nothing.
                    SetData(record.Key, record.Value, true, false);

                    if (record.Key == StorageKeyKey)
                    {
                        StorageKey = record.Value.Data;
                    }

                    if (record.Key == StorageIdKey)
                    {
                        // Guid.Parse throws if the stored id text is not a GUID.
                        StorageId = Guid.Parse(record.Value.Data!);
                    }

                    if (record.Key == CleanedKey)
                    {
                        Cleaned = record.Value.Data == ThreadSafeConstants.True;
                    }
                }
            }
        }

        public void SaveContainer(bool cleanMode)
        {
            lock (_fileLocker)
            {
                using var connection = GetConnection();

                // A ConcurrentDictionary may be changed while it is being enumerated, so deleted
                // records can be dropped inside this loop.
                foreach (var record in Data)
                {
                    // New live records are inserted, stored changed ones are updated, and stored
                    // deleted ones lose both their row and their map entry.
                    if (!record.Value.Stored && !record.Value.Deleted)
                    {
                        InsertData(connection, record.Key, record.Value);
                    }

                    if (record.Value.Stored && record.Value.Modified && !record.Value.Deleted)
                    {
                        UpdateData(connection, record.Key, record.Value);
                    }

                    if (record.Value.Stored && record.Value.Deleted)
                    {
                        DeleteData(connection, record.Key);
                        Data.TryRemove(record.Key, out _);
                    }
                }

                // A save outside clean mode ends the cleaned state. For example, CleanData writes
                // the marker in clean mode, and the next ordinary SetData save removes it from the
                // map and the table and resets Cleaned.
                if (!cleanMode && Cleaned)
                {
                    if (Data.Remove(CleanedKey, out _))
                    {
                        DeleteData(connection, CleanedKey);
                    }

                    Cleaned = false;
                }
            }
        }

        public void DeleteContainer()
        {
            lock (_fileLocker)
            {
                if (File.Exists(FilePath))
                {
                    // Pooled connections keep the file open, so the pools are cleared before the
                    // delete.
                    SqliteConnection.ClearAllPools();
                    File.Delete(FilePath!);
                }
            }
        }

        public bool TryGetData(string dataKey, out StorageData? storageData)
        {
            lock (_dataLocker)
            {
                return GetData(dataKey, out storageData);
            }
        }

        public bool TryDeleteData(string dataKey, out StorageData? storageData)
        {
            return TryDeleteData(dataKey, false, out storageData);
        }

        public bool TryDeleteData(string dataKey, bool cleanMode, out StorageData? storageData)
        {
            lock (_dataLocker)
            {
                return DeleteData(dataKey, cleanMode, out storageData);
            }
        }

        public void SetData(string dataKey, string? data, bool temporary)
        {
            SetData(dataKey, new StorageData(data, temporary), false, false);
        }

        public void SetData(string dataKey, StorageData data, bool loadMode, bool cleanMode)
        {
            lock (_dataLocker)
            {
                SetDataInternal(dataKey, data, loadMode, cleanMode);
            }
        }

        public void CleanData()
        {
            lock (_dataLocker)
            {
                // ToArray takes a snapshot of the temporary records first, because each DeleteData
                // call saves and may remove entries from Data during the loop.
                foreach (var record in Data.Where(r => r.Value.Temporary).ToArray())
                {
                    // Each deletion saves outside clean mode, which also clears any earlier
                    // cleaned marker before it is written again below.
                    DeleteData(record.Key, false, out _);
                }

                // The marker is stored as non-temporary, so a later CleanData does not delete it
                // during its sweep.
                SetDataInternal(CleanedKey, new StorageData(ThreadSafeConstants.True, false), false, true);
                Cleaned = true;
            }
        }

        private SqliteConnection GetConnection()
        {
            // Checked before Open, because opening can create an empty file when none exists.
            var containerExists = File.Exists(FilePath);

            var connection = (SqliteConnection)_sqliteFactory.CreateConnection()!;
            connection.ConnectionString = ThreadSafeConstants.SqliteConnectionStringPrefix + FilePath;
            connection.Open();

            if (!containerExists)
            {
                using var createCommand = new SqliteCommand();
                createCommand.Connection = connection;
                createCommand.CommandText = ThreadSafeConstants.CreateTableQueryText;
                createCommand.CommandType = CommandType.Text;
                createCommand.ExecuteNonQuery();

                var storageKeyData = new StorageData(StorageKey, false);
                InsertData(connection, StorageKeyKey, storageKeyData);
                // The metadata records go into the map already flagged as stored, since InsertData
                // set Stored on them.
                Data[StorageKeyKey] = storageKeyData;

                var storageIdData = new StorageData(StorageId.ToString(), false);
                InsertData(connection, StorageIdKey, storageIdData);
                Data[StorageIdKey] = storageIdData;
            }

            return connection;
        }

        private Dictionary<string, StorageData> LoadData(SqliteConnection connection)
        {
            var result = new Dictionary<string, StorageData>();

            using var command = new SqliteCommand();
            command.Connection = connection;
            command.CommandText = ThreadSafeConstants.LoadDataQueryText;
            command.CommandType = CommandType.Text;

            using var reader = command.ExecuteReader();
            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    var key = CryptoHelper.SimpleDecrypt(reader.GetString(0), _sqlite);
                    var data = reader.IsDBNull(1) ? null : CryptoHelper.SimpleDecrypt(reader.GetString(1), _sqlite);
                    // A NULL temporary column reads as temporary, which matches the writers: they
                    // store 1 when no record is given.
                    var isTemporary = reader.IsDBNull(2) || reader.GetInt32(2) == 1;

                    result.Add(key, new StorageData(data, isTemporary));
                }
            }

            return result;
        }

        private void InsertData(SqliteConnection connection, string key, StorageData? data)
        {
            using var command = new SqliteCommand();
            command.Connection = connection;
            command.CommandText = ThreadSafeConstants.InsertDataQueryText;

            var keyParameter = new SqliteParameter(ThreadSafeConstants.KeyParameterName, DbType.String)
            {
                Value = CryptoHelper.SimpleEncrypt(key, _sqlite)
            };
            command.Parameters.Add(keyParameter);

            var dataParameter = new SqliteParameter(ThreadSafeConstants.DataParameterName, DbType.String)
            {
                Value = data?.Data == null ? null : CryptoHelper.SimpleEncrypt(data.Data, _sqlite)
            };
            command.Parameters.Add(dataParameter);

            var isTemporaryParameter = new SqliteParameter(ThreadSafeConstants.IsTemporaryParameterName, DbType.Int32)
            {
                Value = (data?.Temporary ?? true) ? 1 : 0
            };
            command.Parameters.Add(isTemporaryParameter);

            command.CommandType = CommandType.Text;
            command.ExecuteNonQuery();

            // Once the row is written, the record is marked stored and unmodified, so the next
            // save skips it.
            data!.Stored = true;
            data.Modified = false;
        }

        private void UpdateData(SqliteConnection connection, string key, StorageData? data)
        {
            using var command = new SqliteCommand();
            command.Connection = connection;
            command.CommandText = ThreadSafeConstants.UpdateDataQueryText;

            var keyParameter = new SqliteParameter(ThreadSafeConstants.KeyParameterName, DbType.String)
            {
                Value = CryptoHelper.SimpleEncrypt(key, _sqlite)
            };
            command.Parameters.Add(keyParameter);

            var dataParameter = new SqliteParameter(ThreadSafeConstants.DataParameterName, DbType.String)
            {
                Value = data?.Data == null ? null : CryptoHelper.SimpleEncrypt(data.Data, _sqlite)
            };
            command.Parameters.Add(dataParameter);

            var isTemporaryParameter = new SqliteParameter(ThreadSafeConstants.IsTemporaryParameterName, DbType.Int32)
            {
                Value = (data?.Temporary ?? true) ? 1 : 0
            };
            command.Parameters.Add(isTemporaryParameter);

            command.CommandType = CommandType.Text;
            command.ExecuteNonQuery();

            data!.Stored = true;
            data.Modified = false;
        }

        private void DeleteData(SqliteConnection connection, string key)
        {
            using var command = new SqliteCommand();
            command.Connection = connection;
            command.CommandText = ThreadSafeConstants.DeleteDataQueryText;

            var keyParameter = new SqliteParameter(ThreadSafeConstants.KeyParameterName, DbType.String)
            {
                Value = CryptoHelper.SimpleEncrypt(key, _sqlite)
            };
            command.Parameters.Add(keyParameter);

            command.CommandType = CommandType.Text;
            command.ExecuteNonQuery();
        }

        private bool DeleteData(string dataKey, bool cleanMode, out StorageData? storageData)
        {
            // Returns false for a missing key and for one already marked deleted, so deleting the
            // same key twice reports false the second time; otherwise it marks the record and
            // saves at once.
            var result = Data.TryGetValue(dataKey, out storageData);
            if (result && storageData!.Deleted)
            {
                return false;
            }

            if (result)
            {
                storageData!.Deleted = true;
                SaveContainer(cleanMode);
            }

            return result;
        }

        private bool GetData(string dataKey, out StorageData? storageData)
        {
            // A record marked Deleted but not yet saved away reads as absent, though storageData
            // still receives it.
            var result = Data.TryGetValue(dataKey, out storageData);
            if (result && storageData!.Deleted)
            {
                return false;
            }

            return result;
        }

        private void SetDataInternal(string dataKey, StorageData data, bool loadMode, bool cleanMode)
        {
            var exists = GetData(dataKey, out var existsData);
            // Setting a live record to the same value and temporary flag changes nothing and
            // triggers no save.
            if (exists && existsData!.Data == data.Data && existsData!.Temporary == data.Temporary)
            {
                return;
            }

            // The copy starts with fresh flags. Example: a new key gets Stored false and Modified
            // false and is inserted; a changed existing key gets Stored true and Modified true and
            // is updated; in load mode it gets Stored true and Modified false, so nothing is
            // written.
            var newData = new StorageData(data)
            {
                Stored = exists || loadMode,
                Modified = exists && !loadMode,
                Deleted = false
            };
            Data[dataKey] = newData;

            if (!loadMode)
            {
                SaveContainer(cleanMode);
            }
        }

        /// <summary>
        /// Volatile fields let a value or flag set by one thread be seen by readers that do not
        /// take the container's locks.
        /// </summary>
        public class StorageData
        {
            private volatile string? _data;
            private volatile bool _temporary;
            private volatile bool _stored;
            private volatile bool _modified;
            private volatile bool _deleted;

            public StorageData(string? data, bool temporary)
            {
                Data = data;
                Temporary = temporary;
            }

            /// <summary>
            /// Copies only the value and the temporary flag; Stored, Modified and Deleted start
            /// false.
            /// </summary>
            public StorageData(StorageData data) : this(data.Data, data.Temporary)
            {
            }

            public string? Data { get => _data; set => _data = value; }

            public bool Temporary { get => _temporary; set => _temporary = value; }

            public bool Stored { get => _stored; set => _stored = value; }

            public bool Modified { get => _modified; set => _modified = value; }

            public bool Deleted { get => _deleted; set => _deleted = value; }
        }
    }
}
