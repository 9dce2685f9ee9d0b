using CYRORIO.Plugin.Commands;

namespace CYRORIO.DataProvider.Services.Context;

/// <summary>
/// Refuses active handlers in read-only mode, PowerShell handlers when PowerShell is not allowed,
/// and active handlers whose private data does not allow active commands. Scheduled calls pass.
/// </summary>
public class AccessCheck : IAccessCheck
{
    private readonly IPrivateData _privateData;
    private readonly ISettings _settings;

    public AccessCheck(IPrivateData privateData, ISettings settings)
    {
        _privateData = privateData;
        _settings = settings;
    }

    public void CheckAccess(ICommand command, ICommandHandler handler)
    {
        if (command.IsSchedule)
            return;
        Permissions.SetReadOnly(_settings["ReadOnly"]);
        Permissions.SetAllowPowerShell(_settings["AllowPowerShell"]);
        if (handler.IsActive && Permissions.IsReadOnlySettings())
            throw new ReadOnlyException("");
        if (handler.IsPowerShell && !Permissions.IsAllowPowerShellSettings())
            throw new PowerShellNotAllowedException("");
        if (handler.IsActive && _privateData.PrivateData?.ActiveCommand != true)
            throw new AccessDeniedException("Not enough access rights", new Exception($"Active command {command.ID} without the ActiveCommand flag"));
    }
}
