// Group-task engine types GroupTaskService names (issue 9 writes their work): here only what the compile needs.
// The handlers' RunAsync reports that the group-task engine is not written yet.
using CYRORIO.Agent.Services.GroupTasks.Models;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Control.Models;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Manager.Services;
using CYRORIO.Utils.Schedule;
using Microsoft.Extensions.Logging;

namespace CYRORIO.Agent.Services.GroupTasks.Models
{
    public class GroupTaskWrapper
    {
        public GroupTaskDescriptor Descriptor { get; set; }
        public Dictionary<Guid, GroupTaskData> GroupTaskDataCollection { get; set; } = new();

        public bool IsActual() => Descriptor != null && !Descriptor.Completed;

        public void AbortSuspendedTasks() => throw new NotSupportedException("Group tasks: not written yet (issue 9)");

        public void SetReportedTaskData(GroupTaskData data) => GroupTaskDataCollection[data.TaskGuid] = data;

        public void CleanCompletedTasks(int limit) => throw new NotSupportedException("Group tasks: not written yet (issue 9)");
    }

    public static class StatusKeyNames
    {
        public const string InProgress = nameof(InProgress);
    }

    public static class CommandHashHelper
    {
        public static string Compute(GroupTaskDescriptor descriptor) => throw new NotSupportedException("Group tasks: not written yet (issue 9)");
    }
}

namespace CYRORIO.Agent.Services.GroupTasks.Handlers.Base
{
    public class TaskReportEventArgs : EventArgs
    {
        public GroupTaskDescriptor Descriptor { get; set; }
        public GroupTaskData GroupTaskData { get; set; }
        public string Message { get; set; }
        public bool Completed { get; set; }
        public DateTimeOffset DateReport { get; set; }
    }

    public abstract class TaskHandlerBase
    {
        public event EventHandler<TaskReportEventArgs> Report;

        protected void OnReport(TaskReportEventArgs e) => Report?.Invoke(this, e);

        public virtual Task<bool> RunAsync() => throw new NotSupportedException("Group tasks: not written yet (issue 9)");
    }
}

namespace CYRORIO.Agent.Services.GroupTasks.Handlers
{
    using CYRORIO.Agent.Services.GroupTasks.Handlers.Base;

    public class PluginCommandTaskHandler : TaskHandlerBase
    {
        public PluginCommandTaskHandler(GroupTaskDescriptor descriptor, Scheduler scheduler, bool policy, ISettingsService settingsService,
            IPluginTaskService pluginTaskService, IStorageManager storageManager, bool? firstExec, bool singleExec, bool backgroundExec,
            IHttpClientFactory httpClientFactory, ILogger logger) { }
    }

    public class RunScriptTaskHandler : TaskHandlerBase
    {
        public RunScriptTaskHandler(GroupTaskDescriptor descriptor, Scheduler scheduler, ISettingsService settingsService, IStorageManager storageManager,
            bool? firstExec, bool singleExec, bool backgroundExec, IHttpClientFactory httpClientFactory, ILogger logger) { }
    }

    public class InstallSoftwareTaskHandler : TaskHandlerBase
    {
        public InstallSoftwareTaskHandler(GroupTaskDescriptor descriptor, Scheduler scheduler, ISettingsService settingsService, ISoftwareService softwareService,
            IStorageManager storageManager, bool? firstExec, bool singleExec, bool backgroundExec, IHttpClientFactory httpClientFactory, ILogger logger) { }
    }
}
