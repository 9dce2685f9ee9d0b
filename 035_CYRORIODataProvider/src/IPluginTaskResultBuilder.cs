using CYRORIO.Plugin.Base.Models;

namespace CYRORIO.DataProvider;

public interface IPluginTaskResultBuilder
{
    Task<PluginTaskResult> BuildPluginTaskResult(ICommandHandler handler, CancellationToken cancellationToken);
}
