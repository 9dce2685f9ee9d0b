using Microsoft.Extensions.DependencyInjection;

namespace CYRORIO.DataProvider.Services;

public interface IPluginServiceProvider
{
    IServiceCollection ConfigureServices(IServiceCollection services);
}
