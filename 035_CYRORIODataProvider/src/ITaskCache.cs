namespace CYRORIO.DataProvider;

public interface ITaskCache
{
    Task<T> AddOrGetExisting<T>(string key, Func<Task<T>> valueFactory, TimeSpan evictionTimeout);
}
