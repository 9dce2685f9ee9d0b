namespace CYRORIO.DataProvider.Services;

public interface IBackgroudTaskManager
{
    void Add(Func<CancellationToken, Task> func, CancellationToken cancellationToken);
}
