namespace CYRORIO.DataProvider.Services;

public interface IServerTime
{
    DateTime GetServerUtcTime();
}
