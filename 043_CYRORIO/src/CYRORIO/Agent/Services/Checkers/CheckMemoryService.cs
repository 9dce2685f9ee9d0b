/*
 * Polls the agent process's working-set size in a background loop and requests a restart once it
 * reaches 1 GiB. Start runs RunAsync, which waits an optional pause and then calls CheckMemory
 * every ten minutes until a restart is requested or the token is cancelled. The restart uses the
 * same CommandRestart.RunTask call as the HID checker, passing the injected ICheckHidService in
 * place of itself. Start, Stop, Restart and Dispose share one token source that is swapped under a
 * lock.
 */
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Commands;
using CYRORIO.Agent.Services.Factory;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Agent.Services.Checkers;

public sealed class CheckMemoryService : IDisposable, ICheckMemoryService
{
    private readonly ITaskDataFactory _taskDataFactory;
    /// <summary>
    /// Used only as an argument to CommandRestart.RunTask.
    /// </summary>
    private readonly ICheckHidService _checkHidService;
    private readonly ILogger<CheckMemoryService>? _logger;

    /// <summary>
    /// ________CancellationTokenSource_________
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = new();
    private readonly object _cancellationTokenSourceLocker = new();

    private CancellationTokenSource GetCancellationTokenSource()
    {
        lock (_cancellationTokenSourceLocker)
        {
            return _cancellationTokenSource;
        }
    }

    private void SetCancellationTokenSource(CancellationTokenSource value)
    {
        lock (_cancellationTokenSourceLocker)
        {
            _cancellationTokenSource = value;
        }
    }

    public CheckMemoryService(ITaskDataFactory taskDataFactory, ICheckHidService checkHidService, ILoggerFactory loggerFactory)
    {
        _taskDataFactory = taskDataFactory;
        _checkHidService = checkHidService;
        _logger = loggerFactory?.CreateLogger<CheckMemoryService>();
    }

    public void Start(TimeSpan? pauseTime = default)
    {
        // Replacing the source does not cancel an earlier loop, so Restart calls Stop before
        // Start.
        SetCancellationTokenSource(new CancellationTokenSource());
        _ = Task.Factory.StartNew(async () => await RunAsync(pauseTime, GetCancellationTokenSource().Token),
            GetCancellationTokenSource().Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

    public void Stop()
    {
        GetCancellationTokenSource().Cancel();
    }

    public void Restart(TimeSpan? pauseTime = default)
    {
        Stop();
        Start(pauseTime);
    }

    public bool CheckMemory()
    {
        try
        {
            // WorkingSet64 is the process's physical memory in bytes.
            var process = System.Diagnostics.Process.GetCurrentProcess();
            var usedMemory = process.WorkingSet64;

            // 1073741824 is 2^30, so 1,073,741,823 bytes returns false and exactly 1 GiB or more
            // requests a restart.
            if (usedMemory < 1073741824L)
            {
                return false;
            }

            _logger.Warning("The agent used too much memory. Requesting a restart to fix the problem.");
            // Returning true ends RunAsync, so one restart is requested per Start.
            CommandRestart.RunTask(_taskDataFactory, _checkHidService, 100);
            return true;
        }
        catch (Exception e)
        {
            // On failure the method returns false, so the loop keeps polling.
            _logger.Error(e);
        }

        return false;
    }

    private async Task RunAsync(TimeSpan? delay, CancellationToken cancellationToken)
    {
        try
        {
            if (delay.HasValue)
            {
                // Cancelling during the initial pause exits before the first memory check.
                await Task.Delay(delay.Value, cancellationToken);
            }
        }
        catch (OperationCanceledException e)
        {
            return;
        }

        do
        {
            try
            {
                if (CheckMemory())
                {
                    return;
                }

                // Cancellation during this wait returns at once rather than waiting for the loop
                // condition.
                await Task.Delay(TimeSpan.FromMinutes(10), cancellationToken);
            }
            catch (OperationCanceledException operationCanceledException)
            {
                return;
            }
        } while (!cancellationToken.IsCancellationRequested);
    }

    public void Dispose()
    {
        GetCancellationTokenSource().Cancel();
    }
}
