namespace CYRORIO.DataProvider.Services.Context;

public interface IAsyncResultChannel
{
    void SendSuccessMessage(string message);
    void SendFailureMessage(string error, string result = null);
}
