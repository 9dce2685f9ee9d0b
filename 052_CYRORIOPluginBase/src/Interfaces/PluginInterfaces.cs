using CYRORIO.Plugin.Base.Models;
using CYRORIO.Utils.Exceptions;
using Newtonsoft.Json;

namespace CYRORIO.Plugin.Base.Interfaces
{
    public interface IPluginTaskResult
    {
        Guid Guid { get; }
        DateTime Time { get; }
        Guid? StorageGuid { get; }
        string AuditText { get; }
        object Data { get; }
        bool IsDataEmpty();
    }

    public interface IPluginTask
    {
        PluginData PluginData { get; }
        Guid GetTaskGuid();
        void SetTaskGuid(Guid value);
        bool GetAsyncMode();
        bool GetScheduleMode();
        void SetScheduleMode(bool value);
        Task Run(string[] args = null, CancellationToken cancellationToken = default);
        Task ReportDataWritten(Guid resultGuid, DateTime resultTime, Guid? storageGuid, string data, CancellationToken cancellationToken = default);
        object GetResultAsObject();
        bool GetResultActual();
        bool IsCommandTask();
        string GetCommandTaskName();
        bool IsScheduleTask();
        int GetScheduleTaskDelayTimeInSeconds();
        int GetScheduleTaskDeadLineInSeconds();
        bool GetScheduleTaskAddStatData();
        bool GetScheduleTaskUseFastQueue();
        bool GetScheduleTaskAlwaysForcedSend();
    }

    public interface IStorageManager
    {
        Guid CreateStorage(string storageKey);
        bool TryGetStorage(string storageKey, out Guid dataValue);
        Guid GetDefaultStorageId();
        bool DeleteStorage(Guid storageId);
        void SetData(Guid storageId, string dataKey, string data, bool temporary = true);
        bool TryGetData(Guid storageId, string dataKey, out string value);
        bool DeleteData(Guid storageId, string dataKey);
    }

    /// <summary>Typed data over the string members, stored as JSON.</summary>
    public static class StorageManagerExtensions
    {
        public static void SetData<T>(this IStorageManager manager, Guid storageId, string dataKey, T data, bool temporary = true)
        {
            manager.SetData(storageId, dataKey, JsonConvert.SerializeObject(data), temporary);
        }

        public static bool TryGetData<T>(this IStorageManager manager, Guid storageId, string dataKey, out T value)
        {
            value = default;
            if (!manager.TryGetData(storageId, dataKey, out string json))
            {
                return false;
            }
            value = JsonConvert.DeserializeObject<T>(json);
            return true;
        }
    }

    public interface IScheduleTaskManager
    {
        void Force(string pluginName);
        void ForceAll();
    }

    public interface IReportRegistrator
    {
        void RegisterMessage(ReportMessage message);
        void RegisterChannelMessage(ReportChannelMessage message);
        void RegisterSuccessResult(ReportSuccessResult result);
        void RegisterFailureResult(ReportFailureResult result);
    }

    public interface ICommanderRegistrator
    {
        void RegisterPluginCommand(string commandId, string data);
    }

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
