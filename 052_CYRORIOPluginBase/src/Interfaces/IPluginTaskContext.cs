using CYRORIO.Utils.Exceptions;

namespace CYRORIO.Plugin.Base.Interfaces
{
    public interface IPluginTaskContext
    {
        string GetSellarioStageKey();
        string GetSettingValue(string key);
        DateTime GetServerUtcTime();
        void SetIsLoaded(bool value);
        object GetLogger();
        object GetStorageManager();
        object GetScheduleTaskManager();
        object GetReportRegistrator();
        object GetHttpClientFactory();
        void RegisterMessage(Guid taskGuid, string message, byte progress = 0, bool actions = false, string channelId = null, string channelMessage = null, string channelData = null);
        void RegisterChannelMessage(Guid taskGuid, string channelId, string channelMessage, string channelData = null);
        void RegisterChannelMessage(Guid taskGuid, ProblemException exception, string channelId);
        void RegisterSuccessResult(Guid taskGuid, string result, string message = "Operation completed", bool actions = false, string channelId = null, string channelMessage = null, string channelData = null);
        void RegisterFailureResult(Guid taskGuid, string error, string result, string message = "Operation failure", bool actions = false, string channelId = null, string channelMessage = null, string channelData = null);
    }
}
