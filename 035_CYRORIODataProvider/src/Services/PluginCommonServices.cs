/*
 * Registers the shared plugin services in a dependency injection container. Host objects from the
 * plugin task context are wrapped as singletons, along with the memory cache, task cache, lock and
 * background task manager. Command-level services are scoped, so each scope gets its own command,
 * channels and result builder. TryAdd is used throughout, so anything registered beforehand takes
 * precedence.
 */
using System.Net.Http;
using System.Runtime.Caching;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.DataProvider.Services;

public abstract class PluginCommonServices : IPluginServiceProvider
{
    public virtual IServiceCollection ConfigureServices(IServiceCollection services)
    {
        // These factories resolve IPluginTaskContext when first requested, and GetRequiredService
        // throws if it is not registered.
        services.TryAddSingleton(sp => new LoggerWrapper(sp.GetRequiredService<IPluginTaskContext>().GetLogger()));
        services.TryAddSingleton<IStorageManager>(sp => new StorageManagerWrapper(sp.GetRequiredService<IPluginTaskContext>().GetStorageManager()));
        services.TryAddSingleton<IScheduleTaskManager>(
            sp => new ScheduleTaskManagerWrapper(sp.GetRequiredService<IPluginTaskContext>().GetScheduleTaskManager()));
        services.TryAddSingleton<IHttpClientFactory>(sp => new HttpClientFactoryWrapper(sp.GetRequiredService<IPluginTaskContext>().GetHttpClientFactory()));


        // The cache name is the runtime type name of the concrete derived class.
        services.TryAddSingleton(_ => new MemoryCache(GetType().Name));
        services.TryAddSingleton<ITaskCache, TaskCache>();
        services.TryAddSingleton<IServerTime, ServerTime>();
        services.TryAddSingleton<ILock, Lock>();
        services.TryAddSingleton<IBackgroudTaskManager, BackgroudTaskManager>();

        services.TryAddScoped<IScopedCommandProcessor, ScopedCommandProcessor>();
        services.TryAddScoped<IPluginTaskResultBuilder, PluginTaskResultBuilder>();

        services.TryAddScoped<IAsyncMessageChannel, AsyncMessageChannel>();
        services.TryAddScoped<IAsyncResultChannel, AsyncResultChannel>();
        services.TryAddScoped<IAccessCheck, AccessCheck>();
        services.TryAddScoped<ICommand, PluginCommand>();
        services.TryAddScoped<IPrivateData, PluginPrivateData>();

        services.TryAddScoped<ISettings, Settings>();
        services.TryAddScoped<IScheduleEnforcer, ScheduleEnforcer>();
        services.TryAddScoped<IAudit, Context.Audit>();

        return services;
    }
}
