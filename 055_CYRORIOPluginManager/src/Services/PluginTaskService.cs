using System.Net.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Plugin.Base.Helpers;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugin.Manager.Enums;
using CYRORIO.Plugin.Manager.EventArgs;
using CYRORIO.Plugin.Manager.Executors;
using CYRORIO.Plugin.Manager.Helpers;
using CYRORIO.Plugin.Manager.Models;
using CYRORIO.Utils.Consts;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Plugin.Manager.Services
{
    /// <summary>
    /// Loads the plugin task types from the plugins folder (one load context per assembly), runs the
    /// scheduled ones and invokes the command ones by name. It is also the schedule manager, report
    /// registrator and commander registrator handed to every plugin context.
    /// </summary>
    public class PluginTaskService : IPluginTaskService, IScheduleTaskManager, IReportRegistrator, ICommanderRegistrator
    {
        private readonly IStorageManager _storageManager;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;
        private readonly List<ScheduleTaskExecutor> _scheduleExecutors = new();
        private readonly Dictionary<string, Type> _commandTasks = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<Type> _taskTypes = new();
        private PluginTaskServiceState _state;
        private CancellationTokenSource _pauseSource;

        public PluginTaskService(IStorageManager storageManager, IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory)
        {
            _storageManager = storageManager;
            _httpClientFactory = httpClientFactory;
            _loggerFactory = loggerFactory;
            _logger = loggerFactory.CreateLogger<PluginTaskService>();
        }

        public PluginTaskServiceState State => _state;

        public event EventHandler<PluginTaskServiceStateChangedArgs> StateChanged;
        public event EventHandler<ReportMessageEventArgs> ReportMessage;
        public event EventHandler<PluginCommandEventArgs> PluginCommand;
        public event EventHandler<PluginTaskStartedEventArgs> TaskStarted;
        public event EventHandler<PluginTaskCompletedEventArgs> TaskCompleted;

        public void LoadPlugins(string sellarioStageKey, string pluginDirectory, string filterName,
            IDictionary<string, ScheduleTaskSettings> scheduleTaskSettings = null, CancellationToken cancellationToken = default)
        {
            SetState(PluginTaskServiceState.Loading);
            foreach (var path in FindPluginFiles(pluginDirectory, filterName))
            {
                try
                {
                    var assembly = AssemblyLoader.LoadAssembly(path);
                    if (CertificateHelper.GetCertificate(assembly, _logger) == null)
                        _logger.Debug($"Plugin {path} has no Authenticode certificate");
                    foreach (var type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(PluginTaskBase).IsAssignableFrom(t)))
                        LoadTask(type, sellarioStageKey, scheduleTaskSettings, cancellationToken);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Can't load plugin {path}");
                }
            }
            SetState(PluginTaskServiceState.Loaded);
        }

        /// <summary>
        /// A plugin is Plugins/&lt;Name&gt;/&lt;Name&gt;.dll (its dependencies lie beside it) or a DLL
        /// directly in the plugins folder; the filter keeps the files whose name contains it.
        /// </summary>
        private static IEnumerable<string> FindPluginFiles(string pluginDirectory, string filterName)
        {
            if (!Directory.Exists(pluginDirectory))
                return Array.Empty<string>();
            var files = Directory.GetFiles(pluginDirectory, "*.dll")
                .Concat(Directory.GetDirectories(pluginDirectory)
                    .Select(d => Path.Combine(d, Path.GetFileName(d) + ".dll"))
                    .Where(File.Exists));
            return files.Where(f => string.IsNullOrEmpty(filterName)
                || Path.GetFileName(f).Contains(filterName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private void LoadTask(Type type, string sellarioStageKey, IDictionary<string, ScheduleTaskSettings> scheduleTaskSettings, CancellationToken cancellationToken)
        {
            try
            {
                var context = new PluginTaskContext(type);
                context.SetSellarioStageKey(sellarioStageKey);
                // A LoggerWrapper, not a bare ILogger: plugins call its Log* methods late-bound, and
                // the binder does not see extension methods.
                context.SetLogger(new LoggerWrapper(_loggerFactory.CreateLogger(type.FullName)));
                context.SetStorageManager(_storageManager);
                context.SetScheduleTaskManager(this);
                context.SetReportRegistrator(this);
                context.SetCommanderRegistrator(this);
                context.SetHttpClientFactory(_httpClientFactory);
                PluginTaskHelper.SetContext(type, context);
                PluginTaskHelper.Load(type, cancellationToken);

                var task = new DynamicPluginTask(Activator.CreateInstance(type));
                _taskTypes.Add(type);
                if (task.IsCommandTask())
                    _commandTasks[task.GetCommandTaskName()] = type;
                if (task.IsScheduleTask())
                {
                    ScheduleTaskSettings settings = null;
                    scheduleTaskSettings?.TryGetValue(task.PluginData.Name, out settings);
                    var executor = new ScheduleTaskExecutor(task, settings, task.GetScheduleTaskUseFastQueue(), task.GetScheduleTaskAlwaysForcedSend(), _loggerFactory);
                    executor.Init();
                    Subscribe(executor);
                    _scheduleExecutors.Add(executor);
                }
                _logger.Information($"Plugin task {type.FullName} loaded (command: {task.GetCommandTaskName()}, schedule: {task.IsScheduleTask()})");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Can't load plugin task {type.FullName}");
            }
        }

        private void Subscribe(TaskExecutorBase executor)
        {
            executor.TaskStarted += (_, e) => TaskStarted?.Invoke(this, e);
            executor.TaskCompleted += (_, e) => TaskCompleted?.Invoke(this, e);
        }

        public string GetSettingValue(string key) => new PluginTaskContext(GetType()).GetSettingValue(key);

        public void SetSettingValue(string key, string value) => new PluginTaskContext(GetType()).SetSettingValue(key, value);

        public async Task StartAsync(TimeSpan? pauseTime = default)
        {
            SetState(PluginTaskServiceState.Starting);
            if (pauseTime > TimeSpan.Zero)
                await Task.Delay(pauseTime.Value);
            foreach (var executor in _scheduleExecutors)
                await executor.Start();
            SetState(PluginTaskServiceState.Running);
        }

        public async Task StopAsync()
        {
            _pauseSource?.Cancel();
            SetState(PluginTaskServiceState.Stopping);
            await Task.WhenAll(_scheduleExecutors.Select(e => e.Stop()));
            foreach (var type in _taskTypes)
            {
                try { PluginTaskHelper.Unload(type); }
                catch (Exception ex) { _logger.Error(ex, $"Can't unload plugin task {type.FullName}"); }
            }
            SetState(PluginTaskServiceState.Stopped);
        }

        /// <summary>
        /// Stops the schedules and starts them again after the given time, or at ContinueAsync.
        /// </summary>
        public async Task PauseAsync(TimeSpan time)
        {
            await Task.WhenAll(_scheduleExecutors.Select(e => e.Stop()));
            SetState(PluginTaskServiceState.Pause);
            _pauseSource = new CancellationTokenSource();
            var token = _pauseSource.Token;
            _ = Task.Delay(time, token).ContinueWith(t => ContinueAsync(), TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        public async Task ContinueAsync()
        {
            if (_state != PluginTaskServiceState.Pause)
                return;
            _pauseSource?.Cancel();
            foreach (var executor in _scheduleExecutors)
                await executor.Start();
            SetState(PluginTaskServiceState.Running);
        }

        /// <summary>
        /// Runs the command task with a fresh task and executor, since the executor disposes its task
        /// after one run.
        /// </summary>
        public async Task<InvokeCommandResult> InvokeCommandAsync(InvokeCommandData data)
        {
            if (!_commandTasks.TryGetValue(data.CommandName ?? string.Empty, out var type))
            {
                var error = new KeyNotFoundException($"Command {data.CommandName} is not registered by any plugin");
                _logger.Error(error.Message);
                return new InvokeCommandResult(data.TaskGuid, false, PluginConst.UnhandledExceptionPrefix + JsonConvert.SerializeObject(error), true, error);
            }

            var task = new DynamicPluginTask(Activator.CreateInstance(type));
            if (data.TaskGuid.HasValue)
                task.SetTaskGuid(data.TaskGuid.Value);
            var executor = new CommandTaskExecutor(task, _loggerFactory);
            executor.Init();
            Subscribe(executor);
            await executor.Start(data.Args, true);
            var result = executor.Result as string ?? (executor.Result == null ? null : JsonConvert.SerializeObject(executor.Result));
            return new InvokeCommandResult(executor.TaskGuid, executor.AsyncMode, result, executor.Error, executor.Exception);
        }

        public void ReportDataWritten(Guid taskGuid, Guid resultGuid, DateTime resultTime, Guid? storageGuid, string data)
        {
            foreach (var executor in _scheduleExecutors.Where(e => e.TaskGuid == taskGuid))
                executor.ReportDataWritten(resultGuid, resultTime, storageGuid, data).GetAwaiter().GetResult();
        }

        public void Force(string pluginName)
        {
            foreach (var executor in _scheduleExecutors.Where(e => e.GetPluginName() == pluginName))
                executor.Force();
        }

        public void ForceAll()
        {
            foreach (var executor in _scheduleExecutors)
                executor.Force();
        }

        public void RegisterMessage(ReportMessage message) => ReportMessage?.Invoke(this, new ReportMessageEventArgs(message));

        public void RegisterChannelMessage(ReportChannelMessage message) => RegisterMessage(message.ConvertToMessage());

        public void RegisterSuccessResult(ReportSuccessResult message) => RegisterMessage(message);

        public void RegisterFailureResult(ReportFailureResult message) => RegisterMessage(message);

        public void RegisterPluginCommand(string commandId, string data) => PluginCommand?.Invoke(this, new PluginCommandEventArgs(new PluginCommand(commandId, data)));

        private void SetState(PluginTaskServiceState state)
        {
            var old = _state;
            _state = state;
            StateChanged?.Invoke(this, new PluginTaskServiceStateChangedArgs(old, state));
        }
    }
}
