namespace CYRORIO.DataProvider.Services;

public interface ILock
{
    Task<bool> TryLock(string lockKey);
    void Release(string lockKey);
}
