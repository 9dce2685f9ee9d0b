/*
 * Registers the hardware plugin's services: its identity record, the device inventory, persistent
 * storage, a historical data provider and the GetInfo command handler. The collection is then
 * passed on to the base ConfigureServices.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using CYRORIO.DataProvider;
using CYRORIO.DataProvider.Services;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugins.Shared.Hardware;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugin.Hardware
{
    public class Plugin_HardwareInventory_Services : PluginCommonServices
    {
        public override IServiceCollection ConfigureServices(IServiceCollection services)
        {
            // TryAddSingleton keeps any PluginData that is already registered; otherwise it builds
            // one from the plugin constants and the assembly file version of the task type.
            services.TryAddSingleton(provider => new PluginData(
                new Guid(PluginCheckInformation.PluginGuid),
                PluginCheckInformation.PluginName,
                VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetHardwareInfo>(),
                PluginCheckInformation.PluginDescription,
                3000));

            // The historical provider is created with a selector that maps each device to its
            // (PNPClass, Name) pair, the same pair the command sorts by.
            return base.ConfigureServices(services
                           .AddSingleton<IHardwareInventory, HardwareInventory>()
                           .AddSingleton<IPersistentStorage, AgentStorageManagerPersistentStorage<Plugin_HardwareInventory_Services>>()
                           .AddSingleton<IHistoricalDataProvider>(provider => ActivatorUtilities.CreateInstance<HistoricalDataProvider<PnpDeviceInfo, (string, string)>>(provider, new Func<PnpDeviceInfo, (string, string)>(device => (device.PNPClass, device.Name))))
                           .AddScoped<IPluginCommandHandler, GetHardwareInformationList>());
        }
    }
}
