namespace CYRORIO.DataProvider.Services.Context;

public interface IScheduleEnforcer
{
    void Enforce();
}
