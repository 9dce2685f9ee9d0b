namespace CYRORIO.DataProvider.Services.Context;

public interface IAsyncMessageChannel
{
    void SendResponse(object data);
    void SendProgress(object data);
    void SendException(Exception exception);
}
