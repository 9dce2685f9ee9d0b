namespace CYRORIO.DataProvider;

public interface IPersistentStorage
{
    Guid StorageId { get; }
    T GetValueOrDefault<T>(string key) where T : class;
    void SetValue<T>(string key, T value) where T : class;
}
