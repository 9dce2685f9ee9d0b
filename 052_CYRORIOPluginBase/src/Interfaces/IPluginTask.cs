using CYRORIO.Plugin.Base.Models;

namespace CYRORIO.Plugin.Base.Interfaces
{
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
}
