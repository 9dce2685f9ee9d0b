/*
 * Keeps a local table of group tasks, schedules a job for each one, runs the matching handler when
 * a job fires or a task is forced, and uploads the results to the server. UpdateData merges
 * incoming descriptors into the table and adds, keeps or recreates the scheduler jobs. Each job
 * calls DoTask, which checks for a handler that is still running, recent runs, connectivity and
 * shared plugin storage before it builds a handler and runs it. Handlers send progress through
 * Handler_Report, which updates the table and saves it. A background ProcessWorker repeatedly
 * calls DoAction to upload data and reports not yet sent. Init must run before UpdateData or Stop,
 * because both wait on the scheduler-ready event that Init sets.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Polly;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Options;
using CYRORIO.Agent.Services.GroupTasks.Handlers;
using CYRORIO.Agent.Services.GroupTasks.Handlers.Base;
using CYRORIO.Agent.Services.GroupTasks.Models;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Control.Models;
using Task = System.Threading.Tasks.Task;
using CYRORIO.Control.Models.Enums;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Manager.Services;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Schedule;
using CYRORIO.Utils.Schedule.Enums;

namespace CYRORIO.Agent.Services.GroupTasks;

public sealed class GroupTaskService : IGroupTaskService, IDisposable
{
    #region Constants

    /// <summary>
    /// Key used for the persisted task table in the storage manager, for the plugin setting holding
    /// policy parameters, and for naming the process worker.
    /// </summary>
    private const string GroupTasksStoreKey = "GroupTasks";
    /// <summary>
    /// Folder name under the persistent directory where the scheduler keeps its jobs.
    /// </summary>
    private const string GroupTaskJobKey = "SchedulerGroupTasks";

    #endregion

    #region Fields

    private readonly GroupTasksOptions _groupTasksOptions;

    /// <summary>
    /// Set once the scheduler has been initialised. WaitScheduler blocks on it, so calls that
    /// arrive before Init has finished wait rather than touch an uninitialised scheduler.
    /// </summary>
    private readonly ManualResetEventSlim _jobSchedulerInitedEvent = new();

    private readonly IAgentTaskManager _agentTaskManager;
    private readonly IStorageManager _storageManager;

    private readonly IWaitConnectionService _waitConnectionService;
    private readonly ISettingsService _settingsService;
    private readonly ISoftwareService _softwareService;
    private readonly IPluginTaskService _pluginTaskService;

    private readonly IHttpClientFactory _httpClientFactory;

    /// <summary>
    /// Group tasks keyed by GroupTaskGuid. Every read and write locks this dictionary itself, and
    /// SaveStorage relies on that same lock.
    /// </summary>
    private readonly Dictionary<Guid, GroupTaskWrapper> _groupTasksData = new();

    /// <summary>
    /// The handler currently running for each group task. An entry means "running": DoTask refuses
    /// to start a second run while one exists, and Handler_Report or RemoveFreezeHandlers removes
    /// it.
    /// </summary>
    private readonly Dictionary<Guid, TaskHandlerBase> _handlers = new();

    private readonly CyrorioDataWritter _cyrorioDataWritter;
    private readonly ILogger<GroupTaskService> _logger;

    private readonly Scheduler _scheduler;
    private readonly Random _rnd = new();

    private readonly ProcessWorker _agentProcessWorker;

    #endregion

    #region Constructors

#pragma warning disable CS8618 // Не допускать появления значения NULL в неинициализированных некопируемых конструкторах
    public GroupTaskService(
        IOptions<GroupTasksOptions> groupTasksOptions,
        IAgentTaskManager agentTaskManager,
        IStorageManager storageManager,
        ISettingsService settingsService,
        ISoftwareService softwareService,
        IPluginTaskService pluginTaskService,
        IWaitConnectionService waitConnectionService,
        IHttpClientFactory clientFactory,
        ILoggerFactory loggerFactory)
#pragma warning restore CS8618 // Не допускать появления значения NULL в неинициализированных некопируемых конструкторах
    {
        _groupTasksOptions = groupTasksOptions.Value;

        _agentTaskManager = agentTaskManager;
        _storageManager = storageManager;

        _settingsService = settingsService;
        _softwareService = softwareService;
        _pluginTaskService = pluginTaskService;
        _waitConnectionService = waitConnectionService;

        _httpClientFactory = clientFactory;

        // The scheduler is built from the settings store, but it is not usable until Init calls
        // InitAsync.
        _scheduler = new(_settingsService.GetSchedulerStore());

        _logger = loggerFactory?.CreateLogger<GroupTaskService>()!;

        _cyrorioDataWritter = new CyrorioDataWritter(_settingsService.GetApiClientEndpoint(),
                                             _settingsService.GetZipDataStoreFolder(),
                                             _settingsService.GetSELLARIOStageKey(),
                                             _httpClientFactory,
                                             _logger);

        // The worker calls DoAction in a loop, passing the pause it got back from the previous
        // call, so DoAction controls the upload rhythm.
        _agentProcessWorker = new ProcessWorker(GroupTasksStoreKey, _groupTasksOptions.DelayInSeconds, _waitConnectionService, DoAction, _logger);

        // Starting the scheduler is tied to the worker's Started event, so jobs begin firing only
        // once the worker runs.
        _agentProcessWorker.Started += _agentProcessWorker_Started;
    }

    #endregion

    #region Public

    /// <summary>
    /// The order matters: the ready event must be set before Init_Store, because Init_Store calls
    /// UpdateData, which calls WaitScheduler.
    /// </summary>
    public void Init()
    {
        _scheduler.InitAsync(Path.Combine(Common.Helpers.AppHelper.PersistentDir, GroupTaskJobKey)).Wait();

        _jobSchedulerInitedEvent.Set();

        Init_Store();
    }

    /// <summary>
    /// A null or zero pause falls back to InitialDelayInSeconds. Otherwise the whole seconds are
    /// used, so a pause of 90.7 s gives 90.
    /// </summary>
    public void Start(TimeSpan? pauseTime = null)
    {
        int pauseTimeInSeconds = _groupTasksOptions.InitialDelayInSeconds;

        if (pauseTime is not null && pauseTime != TimeSpan.Zero)
        {
            pauseTimeInSeconds = (int)pauseTime.Value.TotalSeconds;
        }

        _agentProcessWorker.Start(pauseTimeInSeconds);
    }

    /// <summary>
    /// If the scheduler never became ready, WaitScheduler throws InvalidOperationException. It is
    /// logged here so that the worker is still stopped.
    /// </summary>
    public void Stop()
    {
        try
        {
            WaitScheduler();

            _ = _scheduler.Stop();
        }
        catch (InvalidOperationException ex)
        {
            _logger.Error(ex);
        }

        _agentProcessWorker.Stop();
    }

    /// <summary>
    /// Waits at most six times for 10 seconds (c goes from 0 to 5), which is about a minute in
    /// total. It returns at once if the event is already set and throws if it is still unset
    /// afterwards.
    /// </summary>
    private void WaitScheduler()
    {
        int c = 0;

        while (!_jobSchedulerInitedEvent.IsSet && c++ < 6)
        {
            _ = _jobSchedulerInitedEvent.Wait(TimeSpan.FromSeconds(10));
        }

        if (!_jobSchedulerInitedEvent.IsSet)
        {
            throw new InvalidOperationException("Jobs scheduler didn't inited");
        }
    }

    /// <summary>
    /// Clears tasks stuck in a run. It looks only at the run with the latest DateStart. If that run
    /// has no DateEnd and started more than 24 hours ago, the run is aborted and its handler entry
    /// dropped, so DoTask can run the task again. For example, a run started 25 hours ago with no
    /// end is aborted, while one started 23 hours ago is left alone.
    /// </summary>
    public void RemoveFreezeHandlers()
    {
        try
        {
            lock (_groupTasksData)
            {
                foreach (var item in _groupTasksData)
                {
                    if (item.Value is not null)
                    {
                        var task = item.Value.GroupTaskDataCollection.Values.OrderByDescending(x => x.DateStart).FirstOrDefault();

                        if (task is not null)
                        {
                            if (!task.DateEnd.HasValue)
                            {
                                if (task.DateStart.AddHours(24) < DateTime.Now)
                                {
                                    //Remove freeze state
                                    task.AbortTask("Task state has been changed downcoastly");

                                    // The handlers lock is taken while the table lock is held.
                                    // DoTask's IsPluginStorageUsed takes the two locks in the same
                                    // order.
                                    lock (_handlers)
                                    {
                                        if (_handlers.ContainsKey(item.Key))
                                        {
                                            _ = _handlers.Remove(item.Key);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Merges a new set of group tasks into the table. It works on a copy so that scheduler calls
    /// happen outside the lock, then swaps the result in. When groupTaskGuidForceMode is given,
    /// that task's job is created with immediate misfire handling and the task is forced at the
    /// end.
    /// </summary>
    public void UpdateData(IEnumerable<GroupTaskWrapper> data, Guid? groupTaskGuidForceMode)
    {
        // A null input is treated like an empty list, so every current task is removed.
        data ??= Array.Empty<GroupTaskWrapper>();

        _logger.Debug($"Got data to update: {data.Count()} items.");

        try
        {
            WaitScheduler();

            // Only Policy tasks with a PolicyId reach the plugin setting. Each is keyed
            // "PolicyId|GroupTaskGuid" and maps to its Parameters, so a policy "p1" of task G is
            // stored under "p1|G". A repeated PolicyId and Guid pair makes ToDictionary throw,
            // which the outer catch logs.
            var dataToStore = data.Where(x => x.Descriptor.Type == GroupTaskType.Policy
                                           && !string.IsNullOrWhiteSpace(x.Descriptor.PolicyId))
                                  .OrderBy(x => x.Descriptor.PolicyId)
                                  .ToDictionary(x => $"{x.Descriptor.PolicyId}|{x.Descriptor.GroupTaskGuid}",
                                                x => x.Descriptor.Parameters);

            _pluginTaskService.SetSettingValue(GroupTasksStoreKey, JsonConvert.SerializeObject(dataToStore));

            // A snapshot of the table taken under the lock, so the long-running steps below work
            // without holding it.
            Dictionary<Guid, GroupTaskWrapper> current = [];

            lock (_groupTasksData)
            {
                foreach (var item in _groupTasksData)
                {
                    current[item.Key] = item.Value;
                }
            }

            var allTaskId = current.Select(x => x.Key)
                                    .ToArray();

            // Only tasks that pass IsActual are kept or created. Any current task missing from
            // this list is removed together with its job.
            var actualTask = data.Where(x => x.IsActual())
                                 .ToArray();

            var actualTaskId = actualTask.Select(x => x.Descriptor.GroupTaskGuid)
                                           .ToArray();

            List<Guid> removeFreezeHandlersId = [];

            //Remove old
            foreach (var item in current.Where(x => !actualTaskId.Contains(x.Key)).ToArray())
            {
                RemoveJob(item.Value.Descriptor);

                current.Remove(item.Key);

                removeFreezeHandlersId.Add(item.Key);
            }

            //Update old or create new
            foreach (var item in current.Where(x => allTaskId.Contains(x.Key)).ToArray())
            {
                var newData = actualTask.First(x => x.Descriptor.GroupTaskGuid == item.Key);

                // Completed is carried over so that an Immediately task already done is not
                // re-queued by AddJob.
                newData.Descriptor.Completed = item.Value.Descriptor.Completed;
                newData.GroupTaskDataCollection = item.Value.GroupTaskDataCollection;

                if (!item.Value.Descriptor.Equals(newData.Descriptor))
                {
                    bool isForced = groupTaskGuidForceMode.HasValue && newData.Descriptor.GroupTaskGuid == groupTaskGuidForceMode.Value;

                    bool isScheduledRunType = newData.Descriptor.RunType == RunType.Schedule;
                    var isScheduleDataChanged = isScheduledRunType
                                             && (item.Value.Descriptor.ScheduleType != newData.Descriptor.ScheduleType
                                              || JsonConvert.SerializeObject(item.Value.Descriptor.GetSchedule())
                                              != JsonConvert.SerializeObject(newData.Descriptor.GetSchedule()));

                    // The job is rebuilt when the task is forced, when it is not a scheduled task,
                    // or when its schedule type or serialised schedule changed. A scheduled task
                    // whose only change is, for example, its name keeps its existing job.
                    bool recreateJob = isForced
                                   || !isScheduledRunType
                                   || isScheduleDataChanged;

                    if (recreateJob)
                    {
                        RemoveJob(item.Value.Descriptor);
                    }

                    current.Remove(item.Key);

                    // Clearing DateNext on every run record stops an old next-run time from
                    // affecting DoTask's start check under the new descriptor.
                    foreach (var taskData in newData.GroupTaskDataCollection)
                    {
                        //new schedule data => reset date next

                        taskData.Value.DateNext = null;
                    }

                    current[newData.Descriptor.GroupTaskGuid] = newData;

                    if (recreateJob)
                    {
                        AddJob(newData.Descriptor, isForced);
                    }
                }
            }

            //Create Missing Jobs
            foreach (var item in actualTask.Where(x => !allTaskId.Contains(x.Descriptor.GroupTaskGuid)))
            {
                bool isForced = groupTaskGuidForceMode.HasValue && item.Descriptor.GroupTaskGuid == groupTaskGuidForceMode.Value;

                current[item.Descriptor.GroupTaskGuid] = item;

                AddJob(item.Descriptor, isForced);
            }

            // Replaces the whole table with the merged copy under a single lock, so readers never
            // see a half-applied update.
            lock (_groupTasksData)
            {
                _groupTasksData.Clear();

                foreach (var item in current)
                {
                    _groupTasksData[item.Value.Descriptor.GroupTaskGuid] = item.Value;
                }
            }

            lock (_handlers)
            {
                foreach (var item in removeFreezeHandlersId)
                {
                    _ = _handlers.Remove(item);
                }
            }

            // The one-second pause comes before the forced run, after the new jobs were added.
            if (groupTaskGuidForceMode.HasValue)
            {
                Thread.Sleep(1000);

                Force(groupTaskGuidForceMode.Value);
            }

        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Runs a task now, but only if it exists and no handler for it is active. Otherwise the call
    /// does nothing. Because DoTask runs with firstExec and singleExec set, the caller waits for
    /// the run and gets its exception.
    /// </summary>
    public void Force(Guid groupTaskGuid)
    {
        var wrapper = GetGroupTaskWrapper(groupTaskGuid, false);

        if (wrapper is not null)
        {
            var handlerBase = GetHandlerBase(groupTaskGuid);

            if (handlerBase is null)
            {
                _logger.Debug($"Force run task {groupTaskGuid}");

                DoTask(groupTaskGuid, true, true);
            }
        }
    }

    #endregion

    #region Private

    /// <summary>
    /// Starts the scheduler when the worker starts. Failures, including a scheduler that never
    /// became ready, are only logged.
    /// </summary>
    private void _agentProcessWorker_Started(object? sender, EventArgs e)
    {
        try
        {
            WaitScheduler();

            _scheduler.StartAsync().Wait();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// With throwOnError false, an unknown Guid gives null instead of an exception. DoTask, Force
    /// and Handler_Report all use that form.
    /// </summary>
    private GroupTaskWrapper? GetGroupTaskWrapper(Guid groupTaskGuid, bool throwOnError = true)
    {
        lock (_groupTasksData)
        {
            if (!_groupTasksData.ContainsKey(groupTaskGuid))
            {
                if (throwOnError)
                {
                    throw new Exception($"Data corrupted: groupTaskGuid not found");
                }
                else
                {
                    return null;
                }
            }

            return _groupTasksData[groupTaskGuid];
        }
    }

    private TaskHandlerBase? GetHandlerBase(Guid groupTaskGuid)
    {
        lock (_handlers)
        {
            if (!_handlers.ContainsKey(groupTaskGuid))
            {
                return null;
            }
            else
            {
                return _handlers[groupTaskGuid];
            }
        }
    }

    /// <summary>
    /// Loads the saved table from default storage when there is one. If the JSON cannot be read,
    /// the list stays empty and UpdateData then clears the table.
    /// </summary>
    private void Init_Store()
    {
        _logger.Debug("Init Store");

        Guid storageId = _storageManager.GetDefaultStorageId();

        try
        {
            if (_storageManager.TryGetData(storageId, GroupTasksStoreKey, out string data))
            {
                GroupTaskWrapper[] all = Array.Empty<GroupTaskWrapper>();

                try
                {
                    all = JsonConvert.DeserializeObject<GroupTaskWrapper[]>(data);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }

                foreach (var item in all)
                {
                    try
                    {
                        // Runs cut off by a restart are aborted before the merge, one at a time,
                        // so one failing item does not stop the others.
                        item.AbortSuspendedTasks();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }

                // Restores jobs with no forced task, so AddJob queues one-time runs for
                // Immediately tasks that are not completed and for agent-started events.
                UpdateData(all, null);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Writes all wrappers as JSON to default storage. Pass useLocker false only when the caller
    /// already holds the _groupTasksData lock. Because Monitor is reentrant, calling it with true
    /// while holding the lock also works.
    /// </summary>
    public void SaveStorage(bool useLocker = true)
    {
        Guid storageId = _storageManager.GetDefaultStorageId();

        try
        {
            if (useLocker)
            {
                Monitor.Enter(_groupTasksData);
            }

            _storageManager.SetData(storageId, GroupTasksStoreKey, JsonConvert.SerializeObject(_groupTasksData.Values), true);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
        finally
        {
            if (useLocker)
            {
                Monitor.Exit(_groupTasksData);
            }
        }
    }

    /// <summary>
    /// Chooses the handler class from the task type. PluginCommand and Policy both use
    /// PluginCommandTaskHandler and differ only in its boolean argument. Any other type throws. The
    /// new handler is registered in _handlers, and that entry is what marks the task as running.
    /// </summary>
    private TaskHandlerBase BuildHandler(GroupTaskDescriptor descriptor, bool? firstExec, bool singleExec, bool backgroundExec)
    {
        TaskHandlerBase handler;

        if (descriptor.Type == GroupTaskType.PluginCommand)
        {
            handler = new PluginCommandTaskHandler(descriptor, _scheduler,
                                               false,
                                               _settingsService,
                                               _pluginTaskService,
                                               _storageManager,
                                               firstExec,
                                               singleExec,
                                               backgroundExec,
                                               _httpClientFactory,
                                               _logger);
        }
        else if (descriptor.Type == GroupTaskType.RunScript)
        {
            handler = new RunScriptTaskHandler(descriptor,
                                            _scheduler,
                                            _settingsService,
                                            _storageManager,
                                            firstExec,
                                            singleExec,
                                            backgroundExec,
                                            _httpClientFactory,
                                            _logger);
        }
        else if (descriptor.Type == GroupTaskType.InstallSoftware)
        {
            handler = new InstallSoftwareTaskHandler(descriptor,
                                                _scheduler,
                                                _settingsService,
                                                _softwareService,
                                                _storageManager,
                                                firstExec,
                                                singleExec,
                                                backgroundExec,
                                                _httpClientFactory,
                                                _logger);
        }
        else if (descriptor.Type == GroupTaskType.Policy)
        {
            handler = new PluginCommandTaskHandler(descriptor, _scheduler,
                                               true,
                                               _settingsService,
                                               _pluginTaskService,
                                               _storageManager,
                                               firstExec,
                                               singleExec,
                                               backgroundExec,
                                               _httpClientFactory,
                                               _logger);
        }
        else
        {
            throw new Exception("Data corrupted: unknown group task type");
        }

        lock (_handlers)
        {
            // An existing handler for the same Guid is unsubscribed and replaced, so its later
            // reports no longer reach Handler_Report.
            if (_handlers.ContainsKey(descriptor.GroupTaskGuid))
            {
                _handlers[descriptor.GroupTaskGuid].Report -= Handler_Report;

                _logger.Warning($"Handler {descriptor.GroupTaskGuid} already exists. SetNeedAbort...");
            }

            handler.Report += Handler_Report;

            _handlers[descriptor.GroupTaskGuid] = handler;
        }

        return handler;
    }

    /// <summary>
    /// Jobs are keyed by the plain GroupTaskGuid string, the same key AddJob uses. Errors are
    /// logged, not thrown.
    /// </summary>
    private void RemoveJob(GroupTaskDescriptor groupTask)
    {
        var jobKey = $"{groupTask.GroupTaskGuid}";

        try
        {
            if (_scheduler.ExistsJobAsync(jobKey).Result)
            {
                _scheduler.RemoveJobAsync(jobKey).Wait();
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Turns a descriptor into a scheduler job keyed by its Guid. When firstExec is true, scheduled
    /// jobs get ExecuteNow misfire handling, while Immediately and agent-started tasks get no job
    /// at all, because Force runs them directly. Event types other than CyrorioAgentStarted never
    /// get a job.
    /// </summary>
    private void AddJob(GroupTaskDescriptor groupTask, bool firstExec)
    {
        var jobKey = $"{groupTask.GroupTaskGuid}";

        // The job callback runs a normal, non-forced DoTask and waits for it to finish.
        void Callback(string jobKey, ScheduleBase schedule)
        {
            DoTask(groupTask.GroupTaskGuid, false, true);
        }

        try
        {
            if (groupTask.RunType == RunType.Schedule && groupTask.ScheduleType == ScheduleType.OneTime)
            {
                var schedule = (ScheduleOneTimeData)groupTask.GetSchedule();

                // The start time is marked Local so the scheduler reads it as local time. A
                // schedule that fails IsValid gets no job.
                schedule.DateTimeStart = DateTime.SpecifyKind(schedule.DateTimeStart, DateTimeKind.Local);

                if (schedule is not null && !schedule.IsValid())
                {
                    return;
                }

                var scheduleToAdd = schedule;

                if (firstExec)
                {
                    scheduleToAdd.MisfireHandling = ScheduleMisfireHandling.ExecuteNow;
                }

                _scheduler.AddJobAsync(jobKey, scheduleToAdd, Callback).Wait();
            }
            else if (groupTask.RunType == RunType.Schedule && groupTask.ScheduleType != default(ScheduleType))
            {
                var schedule = (ScheduleCronBase)groupTask.GetSchedule();

                // For cron schedules, the start date and optional end date are marked Local and
                // cut down to the date. A start of 14:30 on some day becomes midnight of that day.
                schedule.DateStart = DateTime.SpecifyKind(schedule.DateStart, DateTimeKind.Local).Date;

                if (schedule.DateEnd.HasValue)
                {
                    schedule.DateEnd = DateTime.SpecifyKind(schedule.DateEnd.Value, DateTimeKind.Local).Date;
                }

                if (schedule is not null && !schedule.IsValid())
                {
                    return;
                }

                if (firstExec)
                {
                    schedule.MisfireHandling = ScheduleMisfireHandling.ExecuteNow;
                }

                _scheduler.AddJobAsync(jobKey, schedule, Callback).Wait();
            }
            else if (groupTask.RunType == RunType.Event)
            {
                // An agent-started task is only queued while the worker is not yet running. It is
                // queued as a one-time job 100 ms ahead, so it fires once the scheduler starts.
                if (groupTask.EventType == EventType.CyrorioAgentStarted)
                {
                    if (_agentProcessWorker.Running)
                    {
                        return;
                    }

                    if (!firstExec)
                    {
                        //add job and execute once

                        var schedule = new ScheduleOneTimeData
                        {
                            DateTimeStart = DateTime.Now.AddMilliseconds(100),
                        };

                        _scheduler.AddJobAsync(jobKey, schedule, Callback).Wait();
                    }
                }
            }
            else if (groupTask.RunType == RunType.Immediately)
            {
                // An Immediately task that is not completed becomes a one-time job 100 ms ahead. A
                // completed one gets no job.
                if (!firstExec && !groupTask.Completed)
                {
                    //add job and execute once

                    var schedule = new ScheduleOneTimeData
                    {
                        DateTimeStart = DateTime.Now.AddMilliseconds(100),
                    };

                    _scheduler.AddJobAsync(jobKey, schedule, Callback).Wait();
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Builds a label such as "Name [guid]". When the wrapper or its descriptor is null, the name
    /// part is empty.
    /// </summary>
    private string BuildDescriptor(Guid groupTaskGuid, GroupTaskWrapper? groupTask)
    {
        return $"{(groupTask is not null && groupTask.Descriptor is not null ? groupTask.Descriptor.Name : string.Empty)} [{groupTaskGuid}]";
    }

    /// <summary>
    /// Runs one group task on a pool thread, registered as an agent task for its whole run.
    /// firstExec marks a forced run, and singleExec makes the caller wait. Errors end up in error.
    /// They are rethrown only for forced runs, and error can only be filled at that point when the
    /// run was waited for.
    /// </summary>
    private void DoTask(Guid groupTaskGuid, bool firstExec, bool singleExec)
    {
        // Two tasks share plugin storage when their "PluginCommandId|PolicyId" keys are equal. The
        // storage counts as in use when any of them has an active handler.
        bool IsPluginStorageUsed(string guid)
        {
            lock (_groupTasksData)
            {
                //check single exec job with same guid is not running
                foreach (var item in _groupTasksData.Where(x => x.Value.Descriptor.PluginCommandId + "|" + x.Value.Descriptor.PolicyId == guid))
                {
                    if (GetHandlerBase(item.Value.Descriptor.GroupTaskGuid) is not null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        var groupTaskWrapper = GetGroupTaskWrapper(groupTaskGuid, false);

        string taskDescriptor = BuildDescriptor(groupTaskGuid, groupTaskWrapper);

        string descriptor = $"DoTask {taskDescriptor}";
        var agentTask = new AgentTaskDescriptor
        {
            AgentCustomGuid = groupTaskGuid,
            Code = "DoTask",
            Name = $"Do group task {taskDescriptor}",
            Description = null,
            Data = null,
            Status = StatusKeyNames.InProgress,
            Progress = 0
        };

        _agentTaskManager.Register(agentTask);

        Exception? error = default;

        // Runs the start checks in order: stuck handlers are cleared, and a missing task, an
        // active handler or an unfinished last run make it throw. A non-forced run that started
        // under a minute ago, a future DateNext under DoNothing misfire handling, or an
        // unreachable server make it return quietly. It then waits for shared storage and runs the
        // handler.
        async Task RunTask()
        {
            // Forced runs go to the foreground, and scheduled runs go to the background unless
            // they had to wait for storage.
            bool backgroundExec = !firstExec;

            try
            {
                _logger.Information($"{descriptor}, force: {firstExec}");

                RemoveFreezeHandlers();

                if (groupTaskWrapper is null)
                {
                    throw new Exception($"{descriptor} error: task is missing");
                }

                if (GetHandlerBase(groupTaskGuid) is not null)
                {
                    throw new Exception($"{descriptor} error: skip task (already running)");
                }

                var lastData = groupTaskWrapper.GroupTaskDataCollection.Values.OrderByDescending(x => x.DateStart).FirstOrDefault();

                if (lastData is not null)
                {
                    if (lastData.DateEnd is null)
                    {
                        throw new Exception($"{descriptor} error: contains unfinished jobs (task: {lastData.TaskGuid}, st: {lastData.DateStart}, next: {lastData.DateNext})");
                    }
                    else
                    {
                        //do not spam if some task scheduled often (e.g. each minute)

                        if (!firstExec)
                        {
                            // Example: a non-forced run 45 seconds after the last one started is
                            // skipped, while one 61 seconds after is allowed.
                            var duration = DateTime.Now - lastData.DateStart;

                            if (duration.TotalSeconds < 60)
                            {
                                return;
                            }
                        }
                    }
                }

                //task is overdue and no need run (start to long outside app run)

                if (!firstExec
                        && groupTaskWrapper.Descriptor.ScheduleType != default(ScheduleType)
                        && lastData is not null
                        && lastData.DateNext.HasValue
                        && groupTaskWrapper.Descriptor.GetSchedule().MisfireHandling == ScheduleMisfireHandling.DoNothing
                        && lastData.DateNext > DateTime.Now)
                {
                    _logger.Warning($"{descriptor} error: task is too start (rtc date: {lastData.DateNext})");

                    return;
                }

                // Stays null for offline-capable tasks. Otherwise it holds the result of the
                // connectivity check and is passed on to BuildHandler.
                bool? existApiClient = null;

                if (!groupTaskWrapper.Descriptor.EnableOffline)
                {
                    existApiClient = await _waitConnectionService.CheckApiClient(false, false, Enums.AgentDataType.GroupTaskData);

                    if (!existApiClient.Value)
                    {
                        _logger.Warning($"{descriptor} error: server is not reachable");

                        return;
                    }
                }

                Stopwatch? sw = null;

                if (groupTaskWrapper.Descriptor.Type == GroupTaskType.PluginCommand
                    && !string.IsNullOrWhiteSpace(groupTaskWrapper.Descriptor.PluginCommandId)
                    || groupTaskWrapper.Descriptor.Type == GroupTaskType.Policy
                    && !string.IsNullOrWhiteSpace(groupTaskWrapper.Descriptor.PolicyId))
                {
                    string guid = groupTaskWrapper.Descriptor.PluginCommandId + "|" + groupTaskWrapper.Descriptor.PolicyId;

                    if (IsPluginStorageUsed(guid))
                    {
                        _logger.Warning($"{descriptor} error: storage {guid} used, waiting...");

                        var isNeed = true;

                        sw = new Stopwatch();

                        sw.Start();

                        // Polls once a second for up to 60 seconds. After a timeout the run still
                        // goes ahead; only a warning is logged.
                        while (sw.ElapsedMilliseconds <= 60000
                            && isNeed)
                        {
                            Thread.Sleep(1000);

                            isNeed = IsPluginStorageUsed(guid);
                        }

                        sw.Stop();

                        if (isNeed)
                        {
                            _logger.Warning($"{descriptor} error: storage {guid} used, timeout 60sec");
                        }

                        backgroundExec = false;
                    }
                }

                _logger.Debug($"{descriptor} count: {groupTaskWrapper.GroupTaskDataCollection.Count}, force: {firstExec}");

                // The arguments are positional: the connectivity result goes into the parameter
                // named firstExec, this method's firstExec into singleExec, and backgroundExec as
                // it is.
                _ = await BuildHandler(groupTaskWrapper.Descriptor, existApiClient, firstExec, backgroundExec).RunAsync();
            }
            catch (Exception ex)
            {
                error = ex;

                _logger.Error(ex);
            }
            finally
            {
                // Unregisters the agent task on every path, including the early returns.
                _agentTaskManager.Unregister(agentTask.AgentTaskGuid);
            }
        }

        var runningTask = Task.Run(() => RunTask());

        if (singleExec)
        {
            runningTask.Wait();

            _logger.Information($"{descriptor} start single execute, complete");
        }

        if (firstExec && error is not null)
        {
            throw error;
        }
    }

    /// <summary>
    /// Handles progress from a handler. A completed report stamps DateEnd and removes the handler
    /// entry, so the task can run again. The run data is then merged into the wrapper, old
    /// completed runs are trimmed to StorageTaskLimit, and the table is saved.
    /// </summary>
    private void Handler_Report(object? sender, TaskReportEventArgs e)
    {
        try
        {
            var groupTaskGuid = e.Descriptor.GroupTaskGuid;
            var taskGuid = e.GroupTaskData.TaskGuid;

            var groupTask = GetGroupTaskWrapper(groupTaskGuid, false);
            var groupTaskDescriptor = BuildDescriptor(groupTaskGuid, groupTask);

            _logger.Debug($"Report - group task {groupTaskDescriptor}, sub task {taskGuid}. {{{e.Message}}}");

            if (e.Completed)
            {
                e.GroupTaskData.DateEnd = e.DateReport;

                lock (_handlers)
                {
                    _ = _handlers.Remove(groupTaskGuid);
                }
            }

            if (groupTask is not null)
            {
                groupTask.SetReportedTaskData(e.GroupTaskData);
                groupTask.CleanCompletedTasks(_groupTasksOptions.StorageTaskLimit);
            }

            SaveStorage();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Collects unsent run data and reports under the table lock and uploads them in one call. On a
    /// non-null result it stamps each of them with the same send time and saves. The value returned
    /// is the pause before the next call.
    /// </summary>
    private async Task<ProcessWorkerActionResult> DoAction(int pauseInSecond)
    {
        List<GroupTaskData> data = new();

        List<GroupTaskReportData> reports = new();

        lock (_groupTasksData)
        {
            foreach (var item in _groupTasksData.Values)
            {
                // Select is lazy, so the command hash is computed while AddRange runs under the
                // lock. It is set on every run record, including ones already sent, before Where
                // drops those.
                data.AddRange(item.GroupTaskDataCollection.Select(x =>
                                  {
                                      x.Value.CommandHash = CommandHashHelper.Compute(item.Descriptor);

                                      return x.Value;
                                  })
                                  .Where(x => !x.DateSent.HasValue));

                reports.AddRange(item.GroupTaskDataCollection
                                     .SelectMany(x => x.Value.Reports)
                                     .Where(x => !x.DateSent.HasValue));
            }
        }

        // With nothing to send, the next pause is drawn from 7000 to 14999. Random.Next excludes
        // its upper bound.
        if (data.Count == 0 && reports.Count == 0)
        {
            pauseInSecond = _rnd.Next(7000, 15000);

            return new ProcessWorkerActionResult(pauseInSecond);
        }

        var ownerId = _settingsService.GetOwnerId();
        var hid = MSP360Data.GetHid(true);

        var result = _cyrorioDataWritter.WriteGroupTaskDataAsync(ownerId,
                                                               hid,
                                                               data.ToArray(),
                                                               reports.ToArray()).Result;

        if (result is not null)
        {
            DateTimeOffset now = DateTimeOffset.Now;

            foreach (var item in data)
            {
                item.DateSent = now;
            }

            foreach (var item in reports)
            {
                item.DateSent = now;
            }

            SaveStorage();
        }

        // The next pause depends on the one passed in: below 20000 gives 20000 to 28999, anything
        // else gives 30000 to 38999. An input of 9000 leads to the first range, an input of 25000
        // to the second.
        if (pauseInSecond < 20000)
        {
            pauseInSecond = _rnd.Next(20000, 29000);
        }
        else
        {
            pauseInSecond = _rnd.Next(30000, 39000);
        }

        return new ProcessWorkerActionResult(pauseInSecond);
    }

    #endregion

    #region Dispose

    /// <summary>
    /// The event is unsubscribed before the worker is disposed, so it cannot start the scheduler
    /// during teardown.
    /// </summary>
    public void Dispose()
    {
        _agentProcessWorker.Started -= _agentProcessWorker_Started;
        _agentProcessWorker.Dispose();
    }

    #endregion
}
