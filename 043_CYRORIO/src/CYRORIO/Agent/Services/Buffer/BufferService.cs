/*
 * Keeps the latest serialized statistics snapshot per type in memory and uploads them on a timer.
 * UpdateData stores each TaskData as base64 MessagePack in a shared concurrent pool keyed by type.
 * The nested Handler, driven by a ProcessWorker, collects the pooled snapshots for the known stat
 * types, hands them to IBufferHandeService, and removes what it sent. CreateHandler and
 * DeleteHandler start and stop that worker, with a lock guarding the single handler reference.
 * Force asks a running worker to act without waiting for its delay.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CYRORIO.Agent.Options;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Stat.Models.Data;
using CYRORIO.Stat.Models.Helpers;
using CYRORIO.Utils.Helpers;
using MessagePack;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;

namespace CYRORIO.Agent.Services.Buffer;

public sealed class BufferService : IBufferService, IDisposable
{
    private const string _bufferId = "CyrorioBuffer_";
    /// <summary>
    /// Shared with the handler by reference, so writes from UpdateData are seen by the next upload
    /// cycle.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _pool = new();
    private readonly Object _locker = new();
    private readonly BufferOptions _busOptions;
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<BufferService> _logger;
    private Handler _handler;

    private CancellationTokenSource _cancellationTokenSource;

    public BufferService(IOptions<BufferOptions> busOptions, IServiceProvider serviceProvider, ILoggerFactory loggerFactory)
    {
        _busOptions = busOptions.Value;
        _serviceProvider = serviceProvider;
        _logger = loggerFactory.CreateLogger<BufferService>();
    }

    public void UpdateData(TaskData taskData)
    {
        try
        {
            var bytes = MessagePackSerializer.Serialize(taskData);
            var b64 = Convert.ToBase64String(bytes);

            // A later snapshot of the same type replaces an unsent earlier one, so only the newest
            // per type is uploaded; the key must match the stat type names the handler looks up.
            _pool[_bufferId + taskData.RawData.Type] = b64;

            _logger.Debug($"#{nameof(UpdateData)} => type={taskData.RawData.Type}. Size(b64)={b64.Length}");
        }
        catch (Exception exception)
        {
            _logger.Error(exception);
        }
    }

    public void Force()
    {
        lock (_locker)
        {
            _handler?.Force();
        }
    }

    public void CreateHandler()
    {
        try
        {
            lock (_locker)
            {
                if (_handler != null)
                {
                    // This throw is caught just below and only logged, so a second CreateHandler
                    // call leaves the running handler in place.
                    throw new Exception($"The {nameof(Handler)} instance already exists. Nothing to do.");
                }

                _cancellationTokenSource = new CancellationTokenSource();
                _handler = new Handler(_pool, _busOptions, _serviceProvider, _logger, _cancellationTokenSource);

                _handler.Start();
            }
        }
        catch (Exception exception)
        {
            _logger.Error(exception);
        }
    }

    public async Task DeleteHandler()
    {
        try
        {
            // Cancelling before taking the lock lets the worker begin stopping while this method
            // waits; the lock is taken in short blocks because an await cannot sit inside a lock.
            _cancellationTokenSource?.Cancel();

            lock (_locker)
            {
                if (_handler == null)
                {
                    return;
                }
            }

            var sw = new Stopwatch();
            sw.Start();

            // Polls every 100 ms for up to 10 seconds until the worker reports it is no longer
            // running; after the time limit the handler is disposed anyway.
            while (sw.ElapsedMilliseconds < 10000)
            {
                lock (_locker)
                {
                    if (_handler == null)
                    {
                        return;
                    }

                    if (!_handler.Running)
                    {
                        break;
                    }
                }

                await Task.Delay(100);
            }

            lock (_locker)
            {
                // Another caller may have cleared the handler during the wait, so it is checked
                // again before disposal.
                if (_handler == null)
                {
                    return;
                }

                _handler.Dispose();
                _handler = null;
            }
        }
        catch (Exception exception)
        {
            _logger.Error(exception);
        }
    }

    public void Dispose()
    {
        // Blocks the calling thread until DeleteHandler completes, which can take the full wait.
        DeleteHandler().Wait();
    }

    internal class Handler : IDisposable
    {
        private readonly StatTypeData[] _types = StatHelper.GetStatTypes(true);
        private readonly ConcurrentDictionary<string, string> _pool;
        private readonly BufferOptions _busOptions;
        private readonly ILogger<BufferService> _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly IBufferHandeService _bufferHandeService;
        private readonly IWaitConnectionService _waitConnectionService;
        private readonly ProcessWorker _worker;


        internal Handler(ConcurrentDictionary<string, string> pool, BufferOptions busOptions, IServiceProvider serviceProvider, ILogger<BufferService> logger, CancellationTokenSource cancellationTokenSource)
        {
            _pool = pool;
            _busOptions = busOptions;
            _serviceProvider = serviceProvider;
            _logger = logger;

            // The upload service and the connection checker are resolved from the service provider
            // when the handler is built.
            _bufferHandeService ??= (IBufferHandeService)_serviceProvider.GetService(typeof(IBufferHandeService));
            _waitConnectionService ??= (IWaitConnectionService)_serviceProvider.GetService(typeof(IWaitConnectionService));

            _worker = new ProcessWorker(nameof(BufferService),
                                        _busOptions.DelayInSeconds,
                                        _waitConnectionService,
                                        PerformAction,
                                        _logger,
                                        cancellationTokenSource);
        }

        public void Start()
        {
            _worker.Start(_busOptions.InitialDelayInSeconds);
        }

        public void Force()
        {
            _worker.Force();
        }

        public void Stop()
        {
            _worker.Stop();
        }

        /// <summary>
        /// DeleteHandler polls this to learn when the worker has stopped.
        /// </summary>
        public bool Running => _worker.Running;

        public void Dispose()
        {
            _worker.Dispose();
        }

        /// <summary>
        /// Reads the pooled snapshot for every stat type, skipping missing or blank entries, and
        /// records exactly what was read so that only those values are removed afterwards. If
        /// Handle throws, the removal loop is not reached and every snapshot stays in the pool for
        /// the next cycle.
        /// </summary>
        private async Task<ProcessWorkerActionResult> PerformAction(int intervalCounter)
        {
            var messages = new List<string>();
            var sent = new Dictionary<string, string>();

            foreach (var type in _types)
            {
                var bufferId = _bufferId + type.Name;
                if (_pool.TryGetValue(bufferId, out var base64String) && !string.IsNullOrWhiteSpace(base64String))
                {
                    messages.Add(base64String);
                    sent[bufferId] = base64String;

                    _logger.Debug($"#{nameof(PerformAction)} => message.Len={base64String.Length}. type={type.Name}");
                }
            }

            if (messages.Count == 0)
            {
                return new ProcessWorkerActionResult(0, true);
            }

            await Handle(messages.ToArray());

            foreach (var type in _types)
            {
                var bufferId = _bufferId + type.Name;
                // Clearing is per type after upload, and only the snapshot that was sent is
                // removed, so a snapshot written during the upload stays for the next cycle.
                if (sent.TryGetValue(bufferId, out var sentValue))
                {
                    _pool.TryRemove(new KeyValuePair<string, string>(bufferId, sentValue));
                }
            }

            return new ProcessWorkerActionResult(0, true);
        }

        /// <summary>
        /// Times the upload and rethrows any failure after logging the elapsed time. Cancellations
        /// and unavailable-server errors are not logged here; other exceptions are logged before
        /// being rethrown.
        /// </summary>
        private async Task Handle(string[] messages)
        {
            var sw = new Stopwatch();
            sw.Start();

            Exception exception = null;

            try
            {
                await _bufferHandeService.Handle(messages);
            }
            catch (OperationCanceledException ex)
            {
                exception = ex;
            }
            catch (DataServerNotAvailableException ex)
            {
                exception = ex;
            }
            catch (Exception ex)
            {
                exception = ex;
                _logger.Error(ex);
            }

            sw.Stop();
            _logger.Debug($"#{nameof(Handle)} => messages are written. Elapsed.  Elapsed={sw.Elapsed}");

            if (exception != null)
            {
                throw exception;
            }
        }
    }
}
