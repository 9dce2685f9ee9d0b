using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Enums;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Utils.Helpers;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Helpers
{
    /// <summary>
    /// Delegate for processing the work required by the process.
    /// </summary>
    /// <param name="workDelay">The delay before running work action.</param>
    /// <returns>The time delay in milliseconds before next run.</returns>
    public delegate Task<ProcessWorkerActionResult> ProcessWorkerDelegate(int workDelay);

    /// <summary>
    /// The action result for process work action.
    /// </summary>
    public class ProcessWorkerActionResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessWorkerActionResult" /> class.
        /// </summary>
        /// <param name="nextDelay">The next run delay.</param>
        /// <param name="break">Is the worker process should be stopped immediately.</param>
        public ProcessWorkerActionResult(int nextDelay = default, bool @break = true)
        {
            // Defaults mean one run followed by a normal wait: zero delay falls back to the
            // configured interval, and Break true ends the inner run loop.
            NextDelay = nextDelay;
            Break = @break;
        }

        /// <summary>
        /// Gets the next run delay.
        /// </summary>
        /// <value>
        /// The next delay.
        /// </value>
        public int NextDelay { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the worker process should be stopped immediately.
        /// </summary>
        /// <value>
        ///   <c>true</c> if to break; otherwise, <c>false</c>.
        /// </value>
        public bool Break { get; private set; }
    }

    /// <summary>
    /// The process worker.
    /// </summary>
    public class ProcessWorker : IDisposable
    {
        private readonly string _processName;
        private readonly int _delayInSeconds;
        private readonly IWaitConnectionService _waitConnectionService;
        private readonly ProcessWorkerDelegate _processAction;
        private readonly ILogger _logger;
        private readonly CancellationTokenSource _cts;
        private volatile bool _forceStop;
        private EventHandler _starting;
        private EventHandler _started;
        private volatile bool _running;

        /// <summary>
        /// Occurred before process starting.
        /// </summary>
        public event EventHandler Starting
        {
            add
            {
                // Lock-free subscribe: retry the combine until no other thread has replaced the
                // handler list in between.
                EventHandler eventHandler = _starting;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref _starting, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove
            {
                // Lock-free unsubscribe, retried the same way as add.
                EventHandler eventHandler = _starting;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref _starting, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Occurred after process started.
        /// </summary>
        public event EventHandler Started
        {
            add
            {
                EventHandler eventHandler = _started;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref _started, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = _started;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref _started, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessWorker"/> class.
        /// </summary>
        /// <param name="processName">The process name.</param>
        /// <param name="delayInSeconds">A delay in seconds between processing.</param>
        /// <param name="waitConnectionService">The service to wait connections to all servers.</param>
        /// <param name="processAction">The process action.</param>
        /// <param name="logger">The logger service.</param>
        /// <param name="cts">The cancellation token source.</param>
        public ProcessWorker(string processName, int delayInSeconds, IWaitConnectionService waitConnectionService, ProcessWorkerDelegate processAction, ILogger logger,
            CancellationTokenSource cts = default)
        {
            _processName = processName;
            _delayInSeconds = delayInSeconds;
            _waitConnectionService = waitConnectionService;
            _processAction = processAction;
            _logger = logger;
            // A source passed in may be cancelled by its owner, which stops this worker too. Once
            // cancelled it stays cancelled, so a later Start exits its loop without running the
            // action.
            _cts = cts ?? new CancellationTokenSource();
        }

        /// <summary>
        /// Gets a value indicating whether the process is running.
        /// </summary>
        /// <value>
        ///   <c>true</c> if running; otherwise, <c>false</c>.
        /// </value>
        public bool Running
        {
            get => _running;
            private set => _running = value;
        }

        /// <summary>
        /// Starts the worker process.
        /// </summary>
        /// <param name="initialDelayInSeconds">The initial delay in seconds.</param>
        /// <exception cref="Exception">Same worker process is already running.</exception>
        public void Start(int initialDelayInSeconds)
        {
            if (Running)
            {
                throw new Exception(_processName + " процесс уже запущен");
            }

            // Raised on the calling thread before Running is set. Started is raised later, on the
            // worker thread.
            _starting?.Invoke(this, new EventArgs());
            bool started = false;
            Running = true;
            Task.Run(async () =>
            {
                // Seconds to milliseconds, e.g. 5 becomes 5000.
                int delay = initialDelayInSeconds * 1000;

                try
                {
                    while (!_cts.IsCancellationRequested)
                    {
                        // The first wait ignores Force, so the initial delay always runs out in
                        // full unless cancelled.
                        await Wait(delay, !started);

                        if (_cts.IsCancellationRequested)
                        {
                            break;
                        }

                        // Started fires only once per Start, after the initial delay and before
                        // the first action.
                        if (!started)
                        {
                            started = true;
                            _started?.Invoke(this, new EventArgs());
                        }
                        // Passed to the action as workDelay. It also sets the wait that follows
                        // when the inner loop breaks.
                        delay = _delayInSeconds * 1000;

                        try
                        {
                            // Cancellation here throws to the catch below, which ends the worker.
                            await Task.Delay(100, _cts.Token);

                            // With Break false, the action runs again at once without waiting.
                            // Only Break true, cancellation or WorkerBreakException goes back to
                            // the timed wait.
                            while (!_cts.IsCancellationRequested)
                            {
                                try
                                {
                                    ProcessWorkerActionResult actionResult = await _processAction(delay);
                                    // Zero or negative means the configured interval, e.g. 0 with
                                    // 60 seconds gives 60000.
                                    if (actionResult.NextDelay > default(int))
                                    {
                                        delay = actionResult.NextDelay;
                                    }
                                    else
                                    {
                                        delay = _delayInSeconds * 1000;
                                    }
                                    
                                    if (actionResult.Break)
                                    {
                                        break;
                                    }
                                }
                                catch (OperationCanceledException)
                                {
                                    break;
                                }
                                catch (WorkerBreakException)
                                {
                                    break;
                                }
                                catch (Exception exception)
                                {
                                    // If the servers can be reached, the failure is treated as a
                                    // normal run and the worker waits. Otherwise it retries every
                                    // 60 seconds until a connection returns.
                                    _logger.Error(exception);

                                    if (await _waitConnectionService.CheckApiClient(true, false, AgentDataType.StatData))
                                    {
                                        break;
                                    }

                                    _logger.Warning(_processName + " Ждем подключение к серверам");
                                    // Cancellation during this pause leaves through the outer
                                    // handler and stops the worker.
                                    await Task.Delay(60000, _cts.Token);
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch (Exception exception)
                        {
                            // Other failures outside the action are logged and the loop waits
                            // again instead of stopping.
                            _logger.Error(exception);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception exception)
                {
                    _logger.Error(exception);
                }
                finally
                {
                    // Cleared on every exit path so that Stop and Start see that the worker has
                    // ended.
                    Running = false;
                }
            });
        }

        /// <summary>
        /// Stops the worker process.
        /// </summary>
        public void Stop()
        {
            // Blocks the caller for up to 10 seconds, checking every 100 ms, until the loop has
            // left. After that it returns even if the worker is still running.
            _cts?.Cancel();
            Stopwatch s = new Stopwatch();
            s.Start();
            while (s.ElapsedMilliseconds < 10000 && Running)
            {
                Task.Delay(100).Wait();
            }
        }

        /// <summary>
        /// Force process worker send.
        /// </summary>
        public void Force()
        {
            _logger.Debug(_processName + " Принудительная отправка");
            // Read only inside Wait. A Force made while the action is running is cleared when the
            // next Wait begins, so it is lost.
            _forceStop = true;
        }

        /// <summary>
        /// Waits the specified milliseconds.
        /// </summary>
        /// <param name="milliseconds">The milliseconds.</param>
        /// <param name="forced">Ignores a forced run while set.</param>
        /// <returns>False - if cancellation occurred.</returns>
        private async Task<bool> Wait(long milliseconds, bool forced)
        {
            // Clears any earlier Force so that only one made during this wait shortens it.
            _forceStop = false;

            Stopwatch stopwatch = new Stopwatch();
            try
            {
                stopwatch.Restart();
                // Force is checked every 100 ms, so the wait ends within about 100 ms of it. The
                // bound is inclusive, so a zero delay still takes one 100 ms step.
                while ((!_forceStop || forced) && stopwatch.ElapsedMilliseconds <= milliseconds)
                {
                    await Task.Delay(100, _cts.Token);
                }
                return true;
            }
            catch (OperationCanceledException)
            {
                // Callers check the token themselves rather than relying on this value.
                return false;
            }
            finally
            {
                stopwatch.Stop();
                _forceStop = false;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Waits the same 10 seconds as Stop. The token source is not disposed here.
            Stop();
            GC.SuppressFinalize(this);
        }
    }
}
