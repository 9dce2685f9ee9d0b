/*
 * Watches this machine's HID in a background loop and requests an agent restart when it differs
 * from the baseline held in _currHid. Start launches RunAsync, which waits an optional pause and
 * then calls CheckHidChanges once a minute until a change is found or the current token is
 * cancelled. On macOS and Linux a saved backup HID overrides a differing fresh reading before the
 * comparison. Stop, Restart and Dispose all act on the token source swapped behind a lock.
 */
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Commands;
using CYRORIO.Agent.Services.Factory;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Agent.Services.Checkers;

public sealed class CheckHidService : IDisposable, ICheckHidService
{
    private readonly ITaskDataFactory _taskDataFactory;
    private readonly ILogger<CheckHidService>? _logger;

    /// <summary>
    /// Baseline HID to compare against. It stays unset if the constructor's read throws, and it is
    /// never updated after a change is detected.
    /// </summary>
    private string _currHid;


    /// <summary>
    /// ________CancellationTokenSource_________
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = new();
    /// <summary>
    /// Guards only the swap and read of the source reference, not the source's own Cancel calls.
    /// </summary>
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

    public CheckHidService(ITaskDataFactory taskDataFactory, ILoggerFactory loggerFactory)
    {
        _taskDataFactory = taskDataFactory;
        _logger = loggerFactory?.CreateLogger<CheckHidService>();
        try
        {
            // If this read throws, the error is logged and construction still succeeds.
            // CheckHidChanges then adopts its first non-blank reading as the baseline.
            _currHid = MSP360Data.GetHid(true);
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    public void Start(TimeSpan? pauseTime = default)
    {
        // Start does not cancel a loop that is already running; it only replaces the source.
        // Restart therefore calls Stop first so the old loop ends.
        SetCancellationTokenSource(new CancellationTokenSource());
        // The returned task is discarded, so nothing awaits the loop or observes its exceptions.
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

    /// <summary>
    /// Returns true only when a restart was requested. For example, with baseline "A" and reading
    /// "B", Windows requests a restart. On Linux with backup "A", the HID is reset to "A" and the
    /// method returns false.
    /// </summary>
    public bool CheckHidChanges()
    {
        try
        {
            var newHid = MSP360Data.GetHid(false);
            if (string.IsNullOrWhiteSpace(newHid))
            {
                return false;
            }

            // The first usable reading becomes the baseline without triggering a restart.
            if (string.IsNullOrWhiteSpace(_currHid))
            {
                _currHid = newHid;
                return false;
            }

            if (OperatingSystem.IsMacOS() || OperatingSystem.IsLinux())
            {
                try
                {
                    // The backup wins over the fresh reading. A blank backup is seeded from the
                    // reading; a differing backup is written back via SetHid and used for the
                    // comparison.
                    var backupHid = MSP360Data.GetUnixBackupHid();
                    if (string.IsNullOrWhiteSpace(backupHid))
                    {
                        MSP360Data.SaveUnixBackupHid(newHid, false);
                        _logger.Warning("New backup HID /var/MXB/hid:" + newHid + ":");
                    }
                    else if (!backupHid.Equals(newHid))
                    {
                        _logger.Warning($"HID has been truncated From {newHid} to {backupHid}:");
                        MSP360Data.SetHid(backupHid);
                        newHid = backupHid;
                    }
                }
                catch (Exception e)
                {
                    // A backup read or write failure is logged, and the comparison continues with
                    // the unadjusted reading.
                    _logger.Error(e);
                }
            }

            if (_currHid.Equals(newHid))
            {
                return false;
            }

            _logger.Warning(
                $"HID has been changed {_currHid}:{newHid}:");
            // Returning true makes RunAsync exit. Because _currHid keeps the old value, the loop
            // would otherwise request a restart again every minute.
            CommandRestart.RunTask(_taskDataFactory, this, 100);
            return true;
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }

        return false;
    }

    private async Task RunAsync(TimeSpan? delay, CancellationToken cancellationToken)
    {
        try
        {
            // With a null delay the first check runs immediately. Cancelling during the pause ends
            // the loop before any check runs.
            if (delay.HasValue)
            {
                await Task.Delay(delay.Value, cancellationToken);
            }
        }
        catch (OperationCanceledException operationCanceledException)
        {
            return;
        }

        do
        {
            try
            {
                if (CheckHidChanges())
                {
                    return;
                }

                await Task.Delay(TimeSpan.FromMinutes(1), cancellationToken);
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
