/*
 * Extends the software inventory registration with a different plugin identity and an extra async
 * message channel, reusing every base registration.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using CYRORIO.DataProvider;
using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugin.Base.Models;

namespace CYRORIO.Plugin.Software;

/// <summary>用于注入接口所对应的实现
/// 
/// </summary>
public class Plugin_SoftwareInventory_ServicesEx : Plugin_SoftwareInventory_Services
{
    public override IServiceCollection ConfigureServices(IServiceCollection services)
    {
        // Registered before the base call, so the base TryAddSingleton for PluginData leaves this
        // entry in place.
        services.TryAddSingleton(provider => new PluginData(new Guid(v.af.Plugin_SoftwareInventory_ServicesEx), v.af.CYRORIOSoftware, VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetSoftwareInfo>(), v.af.SeveralProductExcludedPackagesLiteral, 3000));
        // The message channel is added to the collection before the base configuration runs, then
        // all base registrations follow.
        return base.ConfigureServices(services
            .AddScoped<IAsyncMessageChannel, AsyncMessageChannelEx>());
    }
}
