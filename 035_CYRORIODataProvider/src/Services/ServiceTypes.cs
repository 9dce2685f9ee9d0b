using Microsoft.Extensions.DependencyInjection;

namespace CYRORIO.DataProvider.Services;

public interface IPluginServiceProvider
{
    IServiceCollection ConfigureServices(IServiceCollection services);
}

public interface IServerTime
{
    DateTime GetServerUtcTime();
}

public interface ISettings
{
    string this[string index] { get; }
}

public interface ILock
{
    Task<bool> TryLock(string lockKey);
    void Release(string lockKey);
}

public interface IBackgroudTaskManager
{
    void Add(Func<CancellationToken, Task> func, CancellationToken cancellationToken);
}
