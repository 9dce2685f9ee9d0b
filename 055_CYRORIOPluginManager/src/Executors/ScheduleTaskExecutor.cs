/*
 * Runs a plugin task again and again on a timer, and limits how many tasks run at once across all
 * executor instances. It does this with two shared static semaphores: three slots for the fast
 * queue and one for the standard queue. Run first polls until the task context reports it is
 * loaded. It then loops: reset the per-run fields, take a semaphore, run the task, capture its
 * result or turn an exception into a prefixed JSON result, raise the completion event with its
 * flags, and wait the configured delay. Force or cancellation cuts the wait short. Init fills zero
 * delay and deadline settings from the task; a delay still at zero makes Run stop after one pass.
 */
using System.Diagnostics;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugin.Manager.EventArgs;
using CYRORIO.Plugin.Manager.Models;
using CYRORIO.Utils.Consts;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Plugin.Base.Helpers;
using CYRORIO.Utils.Interfaces;

namespace CYRORIO.Plugin.Manager.Executors;

public class ScheduleTaskExecutor : TaskExecutorBase
{
    /// <summary>
    /// Использовать быструю очередь.
    /// </summary>
    private readonly bool _useFastQueue;

    /// <summary>
    /// Всегда форсировать отправку актуального результата.
    /// </summary>
    private readonly bool _alwaysForcedSend;

    /// <summary>
    /// Built from the task type in the constructor; Run waits until its GetIsLoaded returns true
    /// before the first run.
    /// </summary>
    private readonly PluginTaskContext _pluginTaskContext;

    /// <summary>
    /// Форсированное срабатывание
    /// </summary>
    private volatile bool _force;

    /// <summary>
    /// Настройки запланированной задачи.
    /// </summary>
    private ScheduleTaskSettings _scheduleTaskSettings;

    /// <summary>
    /// Последнее запланированное время отправки сообщения.
    /// </summary>
    private DateTime _lastDeadLine;

    /// <summary>
    /// Время исполнения последней операции.
    /// </summary>
    private TimeSpan _worktime;

    /// <summary>
    /// Set by Init from the task; when true, the STAT flag reports true for passes with an actual
    /// result or a deadline-forced send.
    /// </summary>
    private bool _addStatData;

    public ScheduleTaskExecutor(
        DynamicPluginTask task,
        ScheduleTaskSettings scheduleTaskSettings,
        bool useFastQueue,
        bool alwaysForcedSend,
        ILoggerFactory loggerFactory)
        : base(task, loggerFactory)
    {
        _pluginTaskContext = new PluginTaskContext(task.GetTaskType());
        ScheduleTaskSettings = scheduleTaskSettings;
        _useFastQueue = useFastQueue;
        _alwaysForcedSend = alwaysForcedSend;
        Task.SetScheduleMode(true);
    }

    /// <summary>
    /// Настройки запланированной задачи.
    /// </summary>
    public ScheduleTaskSettings ScheduleTaskSettings
    {
        get => _scheduleTaskSettings;
        private set => _scheduleTaskSettings = value;
    }

    /// <summary>
    /// Starts at the default DateTime, so the first pass's elapsed time is huge and forces a send
    /// unless DeadLineInSeconds is set larger still.
    /// </summary>
    public DateTime LastDeadLine
    {
        get => _lastDeadLine;
        set => _lastDeadLine = value;
    }

    public bool AddStatData
    {
        get => _addStatData;
        set => _addStatData = value;
    }

    /// <summary>
    /// Время исполнения последней операции.
    /// </summary>
    public TimeSpan Worktime
    {
        get => _worktime;
        private set => _worktime = value;
    }

    public Guid GetTaskGuid() => Task.GetTaskGuid();

    /// <summary>
    /// Only sets a flag. The delay loop in Run reads it to end its wait early and mark the next
    /// send as forced. If called while a run is in progress, the flag stays set and the following
    /// wait ends at once.
    /// </summary>
    public void Force() => _force = true;

    private static readonly Random Random = new Random();
    /// <summary>
    /// Static, so these limits are shared by every executor in the process, not per task.
    /// </summary>
    private static readonly SemaphoreSlim FastPluginTaskWorkersSemaphoreSlim = new SemaphoreSlim(3);
    private static readonly SemaphoreSlim PluginTaskWorkersSemaphoreSlim = new SemaphoreSlim(1);
    /// <summary>
    /// Hold the names of tasks currently holding a semaphore; they feed only the debug log. The
    /// same name can appear twice, and Remove drops one occurrence.
    /// </summary>
    private static readonly List<string> FastWorkers = new List<string>();

    private static readonly List<string> Workers = new List<string>();
    /// <summary>
    /// Guards both worker lists, which every executor instance changes from its own Run loop.
    /// </summary>
    private static readonly object WorkersLockObject = new object();

    public override void Init()
    {
        // A null settings object is replaced so the zero checks below can fill it.
        _scheduleTaskSettings ??= new ScheduleTaskSettings();
        // Zero means "not configured", so the value comes from the task itself; the same holds for
        // the deadline below.
        if (_scheduleTaskSettings.DelayTimeInSeconds == 0)
            _scheduleTaskSettings.DelayTimeInSeconds = Task.GetScheduleTaskDelayTimeInSeconds();
        if (_scheduleTaskSettings.DeadLineInSeconds == 0)
            _scheduleTaskSettings.DeadLineInSeconds = Task.GetScheduleTaskDeadLineInSeconds();
        AddStatData = Task.GetScheduleTaskAddStatData();
    }

    protected override async Task Run(string[] args = default, CancellationToken cancellationToken = default)
    {
        const string statKey = "STAT";
        const string deadlineForceKey = "DEADLINE FORCE";
        const string alwaysForcedForceKey = "ALWAYSFORCED FORCE";

        State = Enums.PluginTaskExecutorState.Running;
        // Clears any Force call made before Run started, so such a call has no effect.
        _force = false;

        var name = Task.PluginData.Name;
        bool forced = default;
        try
        {
            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                // Polls every 100 ms; on cancellation the break also leaves the main loop
                // unentered, because the token is already cancelled.
                while (!cancellationToken.IsCancellationRequested && !_pluginTaskContext.GetIsLoaded())
                {
                    try
                    {
                        await System.Threading.Tasks.Task.Delay(100, cancellationToken);
                    }
                    catch (OperationCanceledException) { break; }
                }
                stopwatch.Stop();

                if (stopwatch.ElapsedMilliseconds > 5000)
                    Logger.Warning($"{name} awaited the task context for too long ({TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds)})");

                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // Completed is set during the wait between runs; it is switched back here
                        // so the state reads Running while a pass works.
                        if (State == Enums.PluginTaskExecutorState.Completed)
                            State = Enums.PluginTaskExecutorState.Running;
                        AsyncMode = false;
                        Result = null;
                        ResultActual = false;
                        Error = false;
                        Exception = null;

                        SemaphoreSlim semaphoreSlim = _useFastQueue ? FastPluginTaskWorkersSemaphoreSlim : PluginTaskWorkersSemaphoreSlim;

                        var workersRegister = string.Empty;
                        // A snapshot is taken under the lock because other executors add and
                        // remove names concurrently.
                        lock (WorkersLockObject)
                            workersRegister = string.Join(PluginConst.WorkerDelimeter, _useFastQueue ? FastWorkers : Workers) ?? string.Empty;

                        // A previous run lasting more than 0 and at most 1000 ms moves this pass
                        // to the fast semaphore even in standard mode. For example, 800 ms goes
                        // fast and 1500 ms goes standard. The first pass has a zero Worktime and
                        // keeps the configured queue. The list the name is registered in still
                        // follows _useFastQueue.
                        if (Worktime.TotalMilliseconds > 0 && Worktime <= TimeSpan.FromSeconds(1))
                            semaphoreSlim = FastPluginTaskWorkersSemaphoreSlim;

                        Logger.Debug($"{name} requests a semaphore (task queue {(semaphoreSlim == PluginTaskWorkersSemaphoreSlim ? "standard" : "fast")})... (workers on this machine: {workersRegister})");

                        // The short first attempt exists only to log when the task has to queue;
                        // the second call waits with no timeout.
                        if (!await semaphoreSlim.WaitAsync(100, cancellationToken))
                        {
                            Logger.Debug($"{name} is waiting for its semaphore to begin running or force...");
                            await semaphoreSlim.WaitAsync(cancellationToken);
                        }

                        lock (WorkersLockObject)
                        {
                            if (_useFastQueue)
                                FastWorkers.Add(name);
                            else
                                Workers.Add(name);
                        }

                        try
                        {
                            stopwatch.Restart();
                            // Work outside the try only holds the semaphore after it was acquired,
                            // so the finally below releases exactly what was taken.
                            await Task.Run(args, cancellationToken);

                            AsyncMode = Task.GetAsyncMode();
                            Result = Task.GetResultAsObject();
                            ResultActual = Task.GetResultActual();
                            // With alwaysForcedSend, every actual result is sent as forced.
                            if (ResultActual && _alwaysForcedSend)
                                forced = true;
                            stopwatch.Stop();

                            // This duration decides the semaphore choice on the next pass.
                            Worktime = TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds);
                            Logger.Debug($"{name} completed its work. Result = {ResultActual}. Took {Worktime}.");
                            if (Worktime.TotalMilliseconds > 30000)
                                Logger.Warning($"{name} took too long ({Worktime}).");
                        }
                        finally
                        {
                            // The local variable ensures the same semaphore that was acquired is
                            // released, even when Run throws.
                            semaphoreSlim.Release();
                            lock (WorkersLockObject)
                            {
                                if (_useFastQueue)
                                    FastWorkers.Remove(name);
                                else
                                    Workers.Remove(name);
                            }

                        }
                    }
                    catch (OperationCanceledException) { break; }
                    catch (Exception e)
                    {
                        Logger.Error($"{name} caused an exception \r\n{e}");
                        AsyncMode = Task.GetAsyncMode();
                        // Types are matched by simple name only, so a class derived from
                        // ProblemException gets the unhandled-exception prefix.
                        if (e.GetType().Name == typeof(ProblemException).Name)
                            Result = PluginConst.ProblemPrefix + JsonConvert.SerializeObject(e);
                        else
                            Result = PluginConst.UnhandledExceptionPrefix + JsonConvert.SerializeObject(e);
                        ResultActual = true;
                        Error = true;
                        Exception = e;
                        // An error result is never marked forced, and this also clears a forced
                        // flag left by Force; the deadline check can still force the send.
                        forced = false;
                    }

                    try
                    {
                        try
                        {
                            Logger.Debug($"{Task.PluginData.Name}:::{TaskGuid}. Checking if the task needs sending...");
                            var needForce = false;
                            if (forced)
                                needForce = true;
                            else
                            {
                                // Example: with DeadLineInSeconds 60 and the last deadline 61 s
                                // ago, the send is forced and the 60 s window restarts from now.
                                var timeSpanDeadline = DateTime.UtcNow - LastDeadLine;
                                if (timeSpanDeadline.TotalSeconds > ScheduleTaskSettings.DeadLineInSeconds)
                                {
                                    LastDeadLine = DateTime.UtcNow;
                                    needForce = true;
                                }
                            }

                            var stat = AddStatData && (ResultActual || needForce);
                            // The three flags travel as "True" or "False" strings keyed by the
                            // constants above.
                            RaiseTaskCompleted(new PluginTaskCompletedEventArgs(Task.GetTaskGuid(), Task.PluginData, AsyncMode, Result, Error, Exception,
                                new Dictionary<string, string>()
                                {
                                    { statKey, $"{stat}" },
                                    { deadlineForceKey, $"{needForce}" },
                                    { alwaysForcedForceKey, $"{forced}" }
                                }));
                            Logger.Debug($"{Task.PluginData.Name}:::{TaskGuid}. Task events completed. {statKey}: {stat}, {deadlineForceKey}: {needForce}, {alwaysForcedForceKey}: {forced}");
                        }
                        catch (OperationCanceledException) { break; }
                        catch (Exception e)
                        {
                            Logger.Error(e, $"{Task.PluginData.Name}:::{TaskGuid} caused an exception during raising the TaskComplited event.");
                        }
                    }
                    finally
                    {
                        // Clearing here means a forced flag affects exactly one send, whether
                        // raising the event succeeded or threw.
                        forced = false;
                    }

                    var delayTimeInSeconds = ScheduleTaskSettings.DelayTimeInSeconds;
                    // A zero or negative delay turns the executor into a single-shot run that then
                    // ends as Stopped.
                    if (delayTimeInSeconds <= 0)
                        break;

                    Logger.Debug($"{Task.PluginData.Name}:::{TaskGuid} will exit await state after {delayTimeInSeconds} seconds after the executing start...");
                    try
                    {
                        stopwatch.Restart();
                        // Completed between runs, so Stop can cancel the wait instead of waiting
                        // for a Running state that lasts until cancellation.
                        State = Enums.PluginTaskExecutorState.Completed;
                        // Polls every 100 ms. The wait counts from the restart above, so a 30 s
                        // delay exits after about 30000 ms, or sooner once Force sets the flag.
                        while (!_force && stopwatch.ElapsedMilliseconds <= delayTimeInSeconds * 1000)
                            await System.Threading.Tasks.Task.Delay(100, cancellationToken);
                    }
                    catch (OperationCanceledException) { break; }
                    finally
                    {
                        stopwatch.Stop();
                        // A Force seen here, during the wait or left over from the run, makes the
                        // next pass's send forced.
                        if (_force)
                        {
                            forced = true;
                            _force = false;
                        }
                    }
                }
            }
            catch (Exception e) { Logger.Error(e, $"{Task.PluginData.Name}:::{TaskGuid} caused an exception during raising the TaskComplited event."); }
        }
        finally
        {
            // Every exit path, including cancellation and exceptions caught above, leaves the
            // executor in the Stopped state.
            State = Enums.PluginTaskExecutorState.Stopped;
        }
    }
}
