/*
 * Registers the software plugin's metadata, its command handlers, the inventory and storage
 * services and a historical data provider. Every handler is registered as IPluginCommandHandler,
 * so the container holds several implementations of one interface. The metadata uses
 * TryAddSingleton, so a registration made earlier, as in the Ex subclass, is kept.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using CYRORIO.DataProvider;
using CYRORIO.DataProvider.Services;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Software.Commands;
using CYRORIO.Plugins.Shared.Software;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugin.Software;

/// <summary>用于注入接口所对应的实现
/// 
/// </summary>
public class Plugin_SoftwareInventory_Services : PluginCommonServices
{
    public override IServiceCollection ConfigureServices(IServiceCollection services)
    {
        // TryAddSingleton adds nothing if PluginData is already registered, which lets a derived
        // class supply its own identity before calling this method. The version is read from
        // PluginTaskGetSoftwareInfo's assembly.
        services.TryAddSingleton<PluginData>(provider => new PluginData(new Guid(v.af.Plugin_SoftwareInventory_Services), v.af.CYRORIOSoftware, VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetSoftwareInfo>(), v.af.PluginGetSoftwareInfoSeveralProduct, 3000));
        // The inventory and persistent storage are singletons, so each scoped handler resolved
        // here shares one instance of each. The historical provider keys SoftwareInfo by
        // (IdentifyingNumber, Name, User), so the same product for different users counts as
        // separate items.
        return base.ConfigureServices(services)
            .AddScoped<IPluginCommandHandler, GetInstalledSoftwareList>()
            .AddScoped<IPluginCommandHandler, GetInstalledSoftwareListPerMachine>()
            .AddScoped<IPluginCommandHandler, GetInstalledSoftwareListPerUser>()
            .AddScoped<IPluginCommandHandler, AsyncCommandStatusTracker.GetCurrentAsyncOperationStatus>()
            .AddScoped<IPluginCommandHandler, AsyncCommandStatusTracker.GetLatestAsyncOperationStatus>()
            .AddScoped<IPluginCommandHandler, AsyncCommandStatusTracker.TryCancelAsyncOperation>()
            .AddScoped<IPluginCommandHandler, UninstallProduct>()
            .AddScoped<IPluginCommandHandler, UninstallSeveralProduct>()
            .AddScoped<IPluginCommandHandler, CanUninstallProduct>()
            .AddScoped<IPluginCommandHandler, InstallProduct>()
            .AddScoped<IPluginCommandHandler, InstallProductSimple>()
            .AddScoped<IPluginCommandHandler, InstallSoftwareUsingWinget>()
            .AddScoped<IPluginCommandHandler, InstallUpdateUsingWinget>()
            .AddScoped<IPluginCommandHandler, SearchSoftwareUsingWinGet>()
            .AddScoped<IPluginCommandHandler, DetailSoftwareUsingWinGet>()
            .AddSingleton<ISoftwareInventory, SoftwareInventory>()
            .AddSingleton<IPersistentStorage, AgentStorageManagerPersistentStorage<Plugin_SoftwareInventory_Services>>()
            .AddSingleton<IHistoricalDataProvider>(b => ActivatorUtilities.CreateInstance<HistoricalDataProvider<SoftwareInfo, (string, string, string)>>(b, (Func<SoftwareInfo, (string, string, string)>)(d => (d.IdentifyingNumber, d.Name, d.User))));
    }
}
