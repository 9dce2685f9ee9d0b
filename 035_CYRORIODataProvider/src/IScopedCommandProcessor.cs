using CYRORIO.Plugin.Base.Models;

namespace CYRORIO.DataProvider;

public interface IScopedCommandProcessor
{
    Task<PluginTaskResult> GetResultAsync(CancellationToken cancellationToken);
}
