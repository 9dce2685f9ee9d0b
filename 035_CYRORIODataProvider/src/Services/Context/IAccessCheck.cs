namespace CYRORIO.DataProvider.Services.Context;

public interface IAccessCheck
{
    void CheckAccess(ICommand command, ICommandHandler handler);
}
