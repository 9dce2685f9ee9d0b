// Group-task engine that GroupTaskService drives: the task wrapper it stores, the handler base (one run = one
// GroupTaskData, reported on start and end) and one handler per task kind. Server calls: ApiUrls.GroupTaskPrivateData,
// ApiUrls.ScriptBody, ApiUrls.SoftwareSourcePath (stubs/LegacyServer/api.js).
using System.Diagnostics;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Extensions;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Services.GroupTasks.Models;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Control.Models;
using CYRORIO.Control.Models.Enums;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Manager.EventArgs;
using CYRORIO.Plugin.Manager.Models;
using CYRORIO.Plugin.Manager.Services;
using CYRORIO.Utils;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Schedule;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;

namespace CYRORIO.Agent.Services.GroupTasks.Models
{
    public class GroupTaskWrapper
    {
        public GroupTaskDescriptor Descriptor { get; set; }
        public Dictionary<Guid, GroupTaskData> GroupTaskDataCollection { get; set; } = new();

        /// <summary>A task is kept while it is enabled; a completed run-once task stays, so its Completed flag outlives a reload.</summary>
        public bool IsActual() => Descriptor != null && !Descriptor.Disabled;

        public void AbortSuspendedTasks()
        {
            foreach (var data in GroupTaskDataCollection.Values.Where(x => x.DateEnd == null))
            {
                data.AbortTask("Task aborted: the agent stopped while it ran");
            }
        }

        public void SetReportedTaskData(GroupTaskData data)
        {
            GroupTaskDataCollection[data.TaskGuid] = data;
            if (data.DateEnd != null && Descriptor.RunType == RunType.Immediately)
            {
                Descriptor.Completed = true;
            }
        }

        /// <summary>Drops the oldest finished and sent runs beyond the limit.</summary>
        public void CleanCompletedTasks(int limit)
        {
            foreach (var old in GroupTaskDataCollection.Values.Where(x => x.DateEnd != null && x.DateSent != null)
                         .OrderByDescending(x => x.DateStart).Skip(limit).ToArray())
            {
                GroupTaskDataCollection.Remove(old.TaskGuid);
            }
        }
    }

    public static class StatusKeyNames
    {
        public const string InProgress = nameof(InProgress);
    }

    public static class CommandHashHelper
    {
        /// <summary>MD5 of what the task runs (as Helpers/CyrorioMD5Helper computes it).</summary>
        public static string Compute(GroupTaskDescriptor descriptor) => CyrorioMD5Helper.CalculateTaskHash(descriptor);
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

    /// <summary>One run of a group task: a GroupTaskData reported as taken, then as succeeded or failed with the
    /// run's output. Runs in the background unless backgroundExec is false.</summary>
    public abstract class TaskHandlerBase
    {
        protected readonly GroupTaskDescriptor _descriptor;
        protected readonly ISettingsService _settingsService;
        protected readonly IHttpClientFactory _httpClientFactory;
        protected readonly ILogger _logger;
        private readonly Scheduler _scheduler;
        private readonly bool _forced;
        private readonly bool _backgroundExec;

        public event EventHandler<TaskReportEventArgs> Report;

        protected TaskHandlerBase(GroupTaskDescriptor descriptor, Scheduler scheduler, ISettingsService settingsService, bool singleExec, bool backgroundExec,
            IHttpClientFactory httpClientFactory, ILogger logger)
        {
            _descriptor = descriptor;
            _scheduler = scheduler;
            _settingsService = settingsService;
            _forced = singleExec;
            _backgroundExec = backgroundExec;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        protected void OnReport(TaskReportEventArgs e) => Report?.Invoke(this, e);

        public async Task<bool> RunAsync()
        {
            var data = new GroupTaskData
            {
                GroupTaskGuid = _descriptor.GroupTaskGuid,
                TaskGuid = Guid.NewGuid(),
                SourceMode = _descriptor.SourceMode,
                Forced = _forced,
                DateStart = DateTimeOffset.Now,
            };
            try
            {
                data.DateNext = await _scheduler.GetNextRunAsync(_descriptor.GroupTaskGuid.ToString());
            }
            catch (Exception ex)
            {
                _logger.Debug($"No next run of {_descriptor.GroupTaskGuid}: {ex.Message}");
            }
            ReportState(data, "Started", TaskState.Processing, 0, null, null, false);
            var run = Task.Run(async () =>
            {
                try
                {
                    var result = await ExecuteAsync(data);
                    ReportState(data, "Completed", TaskState.Success, 100, result, null, true);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    ReportState(data, "Failed", TaskState.Failure, 100, null, ex.Message, true);
                }
            });
            if (!_backgroundExec)
            {
                await run;
            }
            return true;
        }

        private void ReportState(GroupTaskData data, string message, TaskState state, byte progress, string result, string error, bool completed)
        {
            var now = DateTimeOffset.Now;
            data.Reports.Add(new GroupTaskReportData
            {
                TaskGuid = data.TaskGuid, DateReport = now, Message = message, Progress = progress, State = state,
                Actions = TaskActions.Taken, Result = result, Error = error, Completed = completed,
            });
            OnReport(new TaskReportEventArgs { Descriptor = _descriptor, GroupTaskData = data, Message = message, Completed = completed, DateReport = now });
        }

        /// <summary>The run's work; returns its output, throws on failure.</summary>
        protected abstract Task<string> ExecuteAsync(GroupTaskData data);

        /// <summary>Posts a request (envelope filled like every agent call) to the API; an Error answer throws.</summary>
        protected async Task<TResponse> PostApiAsync<TRequest, TResponse>(string path, TRequest request) where TRequest : BaseRequestData where TResponse : ErrorResponseData
        {
            RequestDataHelper.PrepareData(request, _settingsService.GetOwnerId(), _settingsService.IsNetworkAgent(), _settingsService.GetSELLARIOStageKey(), _logger);
            using var client = _httpClientFactory.CreateClientWithRequestId(string.Empty, request.Computer.HID);
            var response = await client.PostAsync<TRequest, TResponse>(_settingsService.GetApiClientEndpoint() + path, request);
            if (response == null || response.Error)
            {
                throw new ProblemException(response?.ErrorCode ?? 0, response?.ErrorText ?? $"No answer from {path}", AppHelper.GetComputerName(), ProblemPriority.Low);
            }
            return response;
        }

        /// <summary>Runs a process to its end; output, or an error with the exit code.</summary>
        protected static async Task<string> RunProcessAsync(string fileName, IEnumerable<string> arguments, string workingDirectory = null)
        {
            var info = new ProcessStartInfo(fileName) { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = workingDirectory ?? string.Empty };
            foreach (var argument in arguments)
            {
                info.ArgumentList.Add(argument);
            }
            using var process = Process.Start(info);
            var output = process.StandardOutput.ReadToEndAsync();
            var error = await process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            if (process.ExitCode != 0)
            {
                throw new Exception($"{Path.GetFileName(fileName)} exited with {process.ExitCode}: {error}{await output}");
            }
            return await output;
        }
    }
}

namespace CYRORIO.Agent.Services.GroupTasks.Handlers
{
    using CYRORIO.Agent.Services.GroupTasks.Handlers.Base;

    /// <summary>A plugin command (or a policy) run through the plugin host with the task's private data from the server.</summary>
    public class PluginCommandTaskHandler : TaskHandlerBase
    {
        private readonly bool _policy;
        private readonly IPluginTaskService _pluginTaskService;

        public PluginCommandTaskHandler(GroupTaskDescriptor descriptor, Scheduler scheduler, bool policy, ISettingsService settingsService,
            IPluginTaskService pluginTaskService, IStorageManager storageManager, bool? firstExec, bool singleExec, bool backgroundExec,
            IHttpClientFactory httpClientFactory, ILogger logger) : base(descriptor, scheduler, settingsService, singleExec, backgroundExec, httpClientFactory, logger)
        {
            _policy = policy;
            _pluginTaskService = pluginTaskService;
        }

        protected override async Task<string> ExecuteAsync(GroupTaskData data)
        {
            var privateData = await PostApiAsync<GetGroupTaskPrivateDataRequestData, GetGroupTaskPrivateDataResponseData>(ApiUrls.GroupTaskPrivateData,
                new GetGroupTaskPrivateDataRequestData { GroupTaskGuid = _descriptor.GroupTaskGuid });
            var command = _policy ? _descriptor.PolicyId : _descriptor.PluginCommandId;
            // A group-task command runs async: its answer is only "AsyncID = ...", the plugin reports the run's final result later.
            var final = new TaskCompletionSource<ReportMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<ReportMessageEventArgs> onReport = (_, e) =>
            {
                if (e.Message.TaskGuid == data.TaskGuid && e.Message is ReportSuccessResult or ReportFailureResult) final.TrySetResult(e.Message);
            };
            _pluginTaskService.ReportMessage += onReport;
            try
            {
                var result = await _pluginTaskService.InvokeCommandAsync(new InvokeCommandData(data.TaskGuid, command,
                    new[] { _descriptor.Parameters, JsonConvert.SerializeObject(privateData.PrivateData) }));
                if (result.Error)
                {
                    throw new Exception(result.Exception?.Message ?? result.Result);
                }
                if (!result.AsyncMode)
                {
                    return result.Result;
                }
                var report = await final.Task;
                if (report is ReportFailureResult failure)
                {
                    throw new Exception(failure.Error ?? failure.Result ?? failure.Message);
                }
                return ((ReportSuccessResult)report).Result;
            }
            finally
            {
                _pluginTaskService.ReportMessage -= onReport;
            }
        }
    }

    /// <summary>A script whose body the server gives: bash on Linux and macOS, PowerShell on Windows; Parameters are its arguments.</summary>
    public class RunScriptTaskHandler : TaskHandlerBase
    {
        public RunScriptTaskHandler(GroupTaskDescriptor descriptor, Scheduler scheduler, ISettingsService settingsService, IStorageManager storageManager,
            bool? firstExec, bool singleExec, bool backgroundExec, IHttpClientFactory httpClientFactory, ILogger logger)
            : base(descriptor, scheduler, settingsService, singleExec, backgroundExec, httpClientFactory, logger) { }

        protected override async Task<string> ExecuteAsync(GroupTaskData data)
        {
            var script = await PostApiAsync<GetScriptBodyDataRequestData, GetScriptBodyDataResponseData>(ApiUrls.ScriptBody,
                new GetScriptBodyDataRequestData { VersionGuid = _descriptor.ScriptGuid ?? Guid.Empty });
            var file = Path.Combine(Path.GetTempPath(), $"{data.TaskGuid}{(OperatingSystem.IsWindows() ? ".ps1" : ".sh")}");
            await File.WriteAllTextAsync(file, script.Body);
            try
            {
                var arguments = string.IsNullOrWhiteSpace(_descriptor.Parameters) ? Array.Empty<string>() : _descriptor.Parameters.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return OperatingSystem.IsWindows()
                    ? await RunProcessAsync("powershell.exe", new[] { "-NoProfile", "-ExecutionPolicy", "Bypass", "-File", file }.Concat(arguments))
                    : await RunProcessAsync(OperatingSystem.IsMacOS() ? CYRORIO.Agent.Constants.AgentConstants.MACOS_SHELL_BASH : CYRORIO.Agent.Constants.AgentConstants.LINUX_SHELL_BASH, new[] { file }.Concat(arguments));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>Software from a source the server names: downloaded (hash checked when the source is verified), then run with its arguments.</summary>
    public class InstallSoftwareTaskHandler : TaskHandlerBase
    {
        private readonly ISoftwareService _softwareService;

        public InstallSoftwareTaskHandler(GroupTaskDescriptor descriptor, Scheduler scheduler, ISettingsService settingsService, ISoftwareService softwareService,
            IStorageManager storageManager, bool? firstExec, bool singleExec, bool backgroundExec, IHttpClientFactory httpClientFactory, ILogger logger)
            : base(descriptor, scheduler, settingsService, singleExec, backgroundExec, httpClientFactory, logger)
        {
            _softwareService = softwareService;
        }

        protected override async Task<string> ExecuteAsync(GroupTaskData data)
        {
            var source = await PostApiAsync<GetSoftwareSourcePathDataRequestData, GetSoftwareSourcePathDataResponseData>(ApiUrls.SoftwareSourcePath,
                new GetSoftwareSourcePathDataRequestData { SourceGuid = _descriptor.SoftwareSourceGuid });
            var file = Path.Combine(Path.GetTempPath(), data.TaskGuid.ToString(), source.FileName ?? Path.GetFileName(new Uri(source.Path).LocalPath));
            var download = await _softwareService.Download(source.Path, file, true, source.Verified);
            if (source.Verified && download.Valid != true)
            {
                throw new Exception($"{source.Path}: hash {download.Hash} not approved by the server");
            }
            var command = string.IsNullOrWhiteSpace(source.Command) ? download.FilePath : source.Command;
            var arguments = (source.Arguments ?? string.Empty).Replace(CYRORIO.Agent.Constants.AgentConstants.SCRIPT_PATH_URL_TOKEN, download.FilePath);
            return await RunProcessAsync(command, arguments.Split(' ', StringSplitOptions.RemoveEmptyEntries), Path.GetDirectoryName(download.FilePath));
        }
    }
}
