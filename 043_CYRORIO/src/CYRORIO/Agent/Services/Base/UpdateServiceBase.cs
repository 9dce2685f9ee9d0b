/*
 * Runs a background polling loop that repeatedly calls the derived class's TryUpdateAsync and
 * waits between attempts on a fixed schedule of delays. Start creates a fresh cancellation source
 * and launches the loop on a long-running task. Stop cancels whichever source is current, and
 * Restart calls the two in turn. The current source is shared through a locked property, and the
 * running flag is set by the loop and read by IsRunning.
 */
using CYRORIO.Agent.Services.Support;
using System;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.Agent.Settings.Services;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Services.Settings;

namespace CYRORIO.Agent.Services.Base
{
    public abstract class UpdateServiceBase : NotifiedBaseService
    {
        protected readonly ISettingsService _settingsService;
        protected readonly IHttpClientFactory _clientFactory;
        protected readonly ILogger<UpdateSettingsService> _logger;

        protected readonly int _maxDelayIndex;
        /// <summary>
        /// Retry schedule: each failure moves one entry forward through this array, and a success
        /// jumps straight to the last entry.
        /// </summary>
        protected readonly TimeSpan[] _delays = new TimeSpan[]
        {
            TimeSpan.FromMinutes(5),
            TimeSpan.FromMinutes(10),
            TimeSpan.FromMinutes(20),
            TimeSpan.FromMinutes(30),
            TimeSpan.FromMinutes(60),
            TimeSpan.FromMinutes(1440)
        };

        protected CancellationTokenSource _cts = new CancellationTokenSource();
        protected readonly object _cstLocker = new object();
        /// <summary>
        /// Guarded by a lock because Start replaces the source while the loop, Stop and IsRunning
        /// read it from other threads.
        /// </summary>
        protected CancellationTokenSource Cts
        {
            get { lock (_cstLocker) { return _cts; } }
            set { lock (_cstLocker) { _cts = value; } }
        }

        protected bool _isRunning = false;

        protected static readonly Random _random = new Random();

        public UpdateServiceBase(INotifyService notifyService, 
            ISettingsService settingsService, 
            IHttpClientFactory clientFactory,
            ILoggerFactory loggerFactory) : base(notifyService)
        {
            _settingsService = settingsService;
            _clientFactory = clientFactory;
            _logger = loggerFactory?.CreateLogger<UpdateSettingsService>();

            _maxDelayIndex = _delays.Length - 1;
        }

        public virtual void Start(TimeSpan? pauseTime = default)
        {
            Cts = new CancellationTokenSource();
            Task.Factory.StartNew(async () =>
             {
                 await TryStart(pauseTime, Cts.Token); ;
             },
             Cts.Token,
             TaskCreationOptions.LongRunning,
             TaskScheduler.Default);
        }

        async Task TryStart(TimeSpan? pauseTime, CancellationToken token)
        {
            _isRunning = true;

            try
            {
                try
                {
                    if (pauseTime.HasValue) await Task.Delay(pauseTime.Value, token).ConfigureAwait(false);

                }
                catch (OperationCanceledException) { return; }

                int delayIndex = _maxDelayIndex;

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // For example, at minute 3 this is 12, so the loop waits a random 12 to 21
                        // seconds; from minute 15 onward there is no wait.
                        int secondsToWait = 15 - DateTime.UtcNow.Minute;
                        if (secondsToWait > 0) await Task.Delay(_random.Next(secondsToWait, secondsToWait + 10) * 1000, token).ConfigureAwait(false);

                        bool updated = await TryUpdateAsync().ConfigureAwait(false);

                        if (updated && BreakProcessingOnUpdateSuccess) break;

                        // On success the next wait is the 1440-minute entry. On failure the index
                        // moves one step, wrapping from the last entry back to 5 minutes, so
                        // repeated failures wait 5, 10, 20, 30, 60, 1440, then 5 minutes again.
                        delayIndex = updated
                            ? _maxDelayIndex
                            : delayIndex == _maxDelayIndex
                                ? 0
                                : delayIndex + 1;

                        await Task.Delay(_delays[delayIndex], token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) { break; }
                }
            }
            finally
            {
                // Tokens compare equal only when they come from the same source, so a run that
                // Restart has replaced does not clear the flag of the newer run.
                if (Cts.Token == token) _isRunning = false;
            }
        }

        protected abstract Task<bool> TryUpdateAsync();
        protected abstract bool BreakProcessingOnUpdateSuccess { get; }
        public virtual void Stop()
        {
            Cts.Cancel();
        }

        public virtual void Restart(TimeSpan? pauseTime = default)
        {
            Stop();
            // Gives the cancelled loop a short window to observe cancellation before a new source
            // is installed.
            Thread.Sleep(100);
            Start(pauseTime);
        }

        public bool IsRunning => _isRunning && !Cts.IsCancellationRequested;
        public void Dispose() => Cts.Cancel();
    }
}
