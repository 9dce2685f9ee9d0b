using CYRORIO.DataProvider.Services.AsyncCall;
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.DataProvider;

public interface ICommandHandler
{
    CommandHandlerAsync CreateInvocationDelegate(IReadOnlyCollection<Parameter> parameters);
    bool IsActive { get; }
    bool IsPowerShell { get; }
    Type AsyncCallStrategy { get; }
    string ConcurrencyGroup { get; }
}
