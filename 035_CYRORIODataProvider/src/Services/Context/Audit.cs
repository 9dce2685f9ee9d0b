namespace CYRORIO.DataProvider.Services.Context;

public class Audit : IAudit
{
    private readonly ICommand _command;

    public Audit(ICommand command)
    {
        _command = command;
    }

    public string GetAuditMessage() => _command.Command?.AuditText;
}
