namespace CYRORIO.DataProvider.Services.Context;

public interface IAudit
{
    string GetAuditMessage();
}
