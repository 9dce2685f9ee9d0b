using Newtonsoft.Json;

namespace CYRORIO.Plugin.Base.Interfaces
{
    public interface IStorageManager
    {
        Guid CreateStorage(string storageKey);
        bool TryGetStorage(string storageKey, out Guid dataValue);
        Guid GetDefaultStorageId();
        bool DeleteStorage(Guid storageId);
        void SetData(Guid storageId, string dataKey, string data, bool temporary = true);
        bool TryGetData(Guid storageId, string dataKey, out string value);
        bool DeleteData(Guid storageId, string dataKey);
    }

    /// <summary>Typed data over the string members, stored as JSON.</summary>
    public static class StorageManagerExtensions
    {
        public static void SetData<T>(this IStorageManager manager, Guid storageId, string dataKey, T data, bool temporary = true)
        {
            manager.SetData(storageId, dataKey, JsonConvert.SerializeObject(data), temporary);
        }

        public static bool TryGetData<T>(this IStorageManager manager, Guid storageId, string dataKey, out T value)
        {
            value = default;
            if (!manager.TryGetData(storageId, dataKey, out string json))
            {
                return false;
            }
            value = JsonConvert.DeserializeObject<T>(json);
            return true;
        }
    }
}
