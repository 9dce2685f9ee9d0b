/*
 * Abstract base that drives one DynamicPluginTask through a start and stop lifecycle and exposes
 * its state and outcome to callers. Start moves the executor from Stopped or Completed to
 * Starting, creates a fresh CancellationTokenSource and hands its token to the subclass's Run,
 * either awaited or queued on the thread pool. Stop cancels that token, marks the executor
 * Stopping, waits for State to leave Stopping and forces Stopped if it does not. Subclasses
 * implement Init and Run and report back through protected setters and the two raise helpers, with
 * shared values kept in volatile or lock-guarded fields.
 */
using Microsoft.Extensions.Logging;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugin.Manager.Enums;
using CYRORIO.Plugin.Manager.EventArgs;
using CYRORIO.Plugin.Manager.Models;
using CYRORIO.Utils.Extensions;
using CYRORIO.Utils.Helpers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.Plugin.Manager.Executors;

public abstract class TaskExecutorBase
{
    #region Self contained CancellationToken

    /// <summary>
    /// Replaced on every accepted Start; Stop and ReportDataWritten use whichever source the latest
    /// start created.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    #endregion Self contained CancellationToken

    private readonly object _stateLock = new();

    #region Global Events

    public event EventHandler<PluginTaskStartedEventArgs> TaskStarted;

    public event EventHandler<PluginTaskCompletedEventArgs> TaskCompleted;

    #endregion Global Events

    #region PluginTask Vars

    /// <summary>
    /// Starts as Stopped so the first Start call is accepted.
    /// </summary>
    private volatile PluginTaskExecutorState _state = PluginTaskExecutorState.Stopped;

    private volatile bool _asyncMode;

    private readonly object _resultLock = new();
    private volatile object? _result;

    private volatile bool _resultActual;

    private volatile bool _error;

    private readonly object _exceptionLock = new();
    private Exception? _exception;

    #endregion PluginTask Vars

    #region Properties

    public Guid TaskGuid { get; private set; }

    protected DynamicPluginTask Task { get; private set; }

    protected ILogger Logger { get; private set; }

    public PluginTaskExecutorState State
    {
        get
        {
            lock (_stateLock)
            {
                return _state;
            }
        }
        protected set
        {
            lock (_stateLock)
            {
                _state = value;
            }
        }
    }

    public bool AsyncMode
    {
        get
        {
            return _asyncMode;
        }
        protected set
        {
            _asyncMode = value;
        }
    }

    public object? Result
    {
        get
        {
            lock (_resultLock)
            {
                return _result;
            }
        }
        protected set
        {
            lock (_resultLock)
            {
                _result = value;
            }
        }
    }

    public bool ResultActual
    {
        get
        {
            return _resultActual;
        }
        protected set
        {
            _resultActual = value;
        }
    }

    public bool Error
    {
        get
        {
            return _error;
        }
        protected set
        {
            _error = value;
        }
    }

    public Exception Exception
    {
        get
        {
            lock (_exceptionLock)
            {
                return _exception;
            }
        }
        protected set
        {
            lock (_exceptionLock)
            {
                _exception = value;
            }
        }
    }

    #endregion PluginTask Exposed

    #region Default Constructor

    /// <summary>
    /// Create a new instance of PluginTaskExecutor.
    /// </summary>
    /// <param name="pluginTask">PluginTask used for Executor</param>
    /// <param name="loggerFactory">Logger Factory used for creating PluginTask logger</param>
    public TaskExecutorBase(DynamicPluginTask pluginTask, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
    {
        TaskGuid = pluginTask.GetTaskGuid();
        Task = pluginTask;
        Logger = loggerFactory.CreateLogger<TaskExecutorBase>();
    }

    #endregion Default Constructor

    #region Public Methods

    public abstract void Init();

    public string GetPluginName()
    {
        return Task.PluginData.Name;
    }

    public Type GetTaskType()
    {
        return Task.GetTaskType();
    }

    public string? GetSettingValue(string key)
    {
        // A new context is built from the task's Type on each call; the executor keeps no context
        // of its own.
        var ptc = new PluginTaskContext(Task.GetTaskType());

        return ptc.GetSettingValue(key);
    }

    public void SetSettingValue(string key, string value)
    {
        var ptc = new PluginTaskContext(Task.GetTaskType());

        ptc.SetSettingValue(key, value);
    }

    public void SetServerUtcTime(DateTime value)
    {
        var ptc = new PluginTaskContext(Task.GetTaskType());

        ptc.SetServerUtcTime(value);
    }

    /// <summary>
    /// Start the task
    /// </summary>
    /// <param name="args">Args for the task</param>
    /// <param name="wait">Wait for the task to complete</param>
    /// <returns>Task</returns>
    public async Task Start(string[] args = null, bool wait = false)
    {
        // Check if the task is stopping
        while (State == PluginTaskExecutorState.Stopping)
        {
            // Polls once per second until a stop in progress finishes, so a restart never overlaps
            // a cancellation still being awaited.
            await System.Threading.Tasks.Task.Delay(1000);
        }

        // Only Stopped or Completed executors are started; any other state, such as Starting,
        // makes the call return without effect.
        if (State == PluginTaskExecutorState.Stopped ||
            State == PluginTaskExecutorState.Completed)
        {
            State = PluginTaskExecutorState.Starting;

            try
            {
                // A new source per run means a token cancelled by an earlier Stop does not cancel
                // this run.
                _cancellationTokenSource = new CancellationTokenSource();

                // Run in the same thread
                if (wait)
                    await Run(args, _cancellationTokenSource.Token);
                else
                    _ = System.Threading.Tasks.Task.Run(async () =>
                    {
                        // With wait false, Start returns once Run has been queued, and exceptions
                        // thrown inside Run on this path do not reach the catch blocks below.
                        await Run(args, _cancellationTokenSource.Token);
                    });
            }
            catch (OperationCanceledException)
            {
                // Task was cancelled - this is expected behavior
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so Start does not throw for a failing awaited
                // run.
                Logger.Error(ex, $"Error running Plugin: {Task.PluginData.Name} - {TaskGuid}");
            }
        }
    }

    /// <summary>
    /// Stop the task
    /// </summary>
    /// <returns>Task</returns>
    public async Task Stop()
    {
        // Wait for a stop already in progress
        while (State == PluginTaskExecutorState.Stopping)
        {
            await System.Threading.Tasks.Task.Delay(1000);
        }

        // Every state except Stopped and Stopping qualifies, including Completed.
        if (State != PluginTaskExecutorState.Stopped && State != PluginTaskExecutorState.Stopping)
        {
            State = PluginTaskExecutorState.Stopping;

            try
            {
                if (_cancellationTokenSource != null)
                    _cancellationTokenSource.Cancel();

                // The predicate turns true once State is no longer Stopping, which depends on Run
                // or another caller changing State; the limit passed is 1000 * 10 = 10000.
                await TaskHelper.WaitAsync(t => IsNotStopping(t), 1000 * 10);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error invoking cancellation on task {TaskGuid}.");
            }

            // If nothing moved State off Stopping during the wait, it is forced to Stopped so
            // later Start and Stop calls do not poll forever.
            if (State == PluginTaskExecutorState.Stopping)
                State = PluginTaskExecutorState.Stopped;
        }
    }

    public async Task ReportDataWritten(Guid resultGuid, DateTime resultTime, Guid? storageGuid, string data)
    {
        try
        {
            // Forwards the written-data notice to the task with the current run's token; any
            // failure is logged, not rethrown.
            await Task.ReportDataWritten(resultGuid, resultTime, storageGuid, data, _cancellationTokenSource.Token);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Error Reporting Data Change for Plugin: {Task.PluginData.Name} - {TaskGuid}");
        }
    }

#pragma warning disable CA1816 // Dispose methods should call SuppressFinalize
    public async Task DisposeTask()
    {
        // Stopping first cancels the running Run before the task object is disposed.
        await Stop();

        // Disposal is attempted only when the task implements IDisposable, and errors are logged
        // so DisposeTask does not throw from Dispose.
        if (Task is IDisposable disp)
        {
            try
            {
                disp.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error disposing task / plugin. {Task.PluginData.Name} - {TaskGuid}");
            }
        }
    }

    #endregion
#pragma warning restore CA1816 // Dispose methods should call SuppressFinalize

    #region Private Methods

    protected abstract Task Run(string[] args = null, CancellationToken cancellationToken = default);

    protected virtual void RaiseTaskStarted(PluginTaskStartedEventArgs args)
    {
        TaskStarted?.Invoke(this, args);
    }

    protected virtual void RaiseTaskCompleted(PluginTaskCompletedEventArgs args)
    {
        try
        {
            // Invoked without a null check, so with no subscribers the NullReferenceException is
            // caught and logged as a missing handler instead of propagating.
            TaskCompleted(this, args);
        }
        catch (NullReferenceException ex)
        {
            Logger.Error(ex, $"No Local/Global Task Handler for {TaskGuid}");
        }
    }

    private Task<bool> IsNotStopping(CancellationToken c)
    {
        // Wraps the synchronous State check in a completed Task to fit the asynchronous predicate
        // passed by Stop.
        return System.Threading.Tasks.Task.FromResult(State != PluginTaskExecutorState.Stopping);
    }

    #endregion
}
