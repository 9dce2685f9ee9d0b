/*
 * Runs the device agent as a hosted background service. It loads a stored identity, enrolls with
 * the server when there is none, and then runs four independent loops: metrics and heartbeats,
 * inventory with patch scans, command leasing and execution, and offline spool flushing. All loops
 * share the identity, one reconnect backoff and the inventory gate. Each loop ticks about once a
 * second and acts only when its own next-due time has passed. Telemetry, heartbeats and inventory
 * go out through SendOrSpoolAsync, which sends directly when allowed and otherwise writes to a
 * bounded spool that the flush loop drains later. Commands are validated, checked against a
 * completion journal keyed by idempotency key, executed, and journaled before their final result
 * is sent.
 */
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Extensions.Options;
using Cyrorio.Agent.Collectors;
using Cyrorio.Agent.Configuration;
using Cyrorio.Agent.Infrastructure;
using Cyrorio.Agent.Jobs;
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Services;

public sealed class AgentWorker : BackgroundService
{
    /// <summary>
    /// Prefers the informational version, then the assembly version, then "unknown". It is computed
    /// once per process and sent in enrollment requests and heartbeats.
    /// </summary>
    private static readonly string AgentVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? Assembly.GetExecutingAssembly().GetName().Version?.ToString()
        ?? "unknown";

    private readonly AgentOptions _options;
    private readonly AgentIdentityStore _identityStore;
    private readonly IAgentApiClient _apiClient;
    private readonly ISystemMetricsCollector _metricsCollector;
    private readonly IInventoryCollector _inventoryCollector;
    private readonly IAgentCommandExecutor _commandExecutor;
    private readonly CommandCompletionJournal _completionJournal;
    private readonly BoundedJsonlSpool _spool;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<AgentWorker> _logger;
    /// <summary>
    /// One backoff is shared by every loop. A failure recorded by any send path gates enrollment,
    /// command polling, spool flushing and direct sends alike, and every success path calls
    /// MarkSucceeded on the same state.
    /// </summary>
    private readonly ReconnectBackoff _backoff = new(null, null);
    /// <summary>
    /// Serializes inventory collection so the scheduled inventory and a command-triggered refresh
    /// never run at the same time.
    /// </summary>
    private readonly SemaphoreSlim _inventoryGate = new(1, 1);
    /// <summary>
    /// Volatile because the heartbeat loop writes it on enrollment while the other loops read it
    /// from other threads.
    /// </summary>
    private volatile AgentIdentity? _identity;

    /// <summary>
    /// Each next-due time is written only by ExecuteAsync before the loops start and by the one
    /// loop that owns it.
    /// </summary>
    private DateTimeOffset _nextCollectionAt;
    private DateTimeOffset _nextHeartbeatAt;
    private DateTimeOffset _nextInventoryAt;
    private DateTimeOffset _nextPatchScanAt;
    private DateTimeOffset _nextCommandPollAt;
    private DateTimeOffset _nextSpoolFlushAt;

    public AgentWorker(
        IOptions<AgentOptions> options,
        AgentIdentityStore identityStore,
        IAgentApiClient apiClient,
        ISystemMetricsCollector metricsCollector,
        IInventoryCollector inventoryCollector,
        IAgentCommandExecutor commandExecutor,
        CommandCompletionJournal completionJournal,
        BoundedJsonlSpool spool,
        TimeProvider timeProvider,
        ILogger<AgentWorker> logger)
    {
        _options = options.Value;
        _identityStore = identityStore;
        _apiClient = apiClient;
        _metricsCollector = metricsCollector;
        _inventoryCollector = inventoryCollector;
        _commandExecutor = commandExecutor;
        _completionJournal = completionJournal;
        _spool = spool;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Null until the device has enrolled. The other loops then skip their work until the
        // heartbeat loop's enrollment sets it.
        _identity = await _identityStore.LoadAsync(stoppingToken).ConfigureAwait(false);
        var now = _timeProvider.GetUtcNow();
        _nextCollectionAt = now;
        _nextHeartbeatAt = now;
        // Example: with a delay of 60 and a jitter of 30, the first inventory runs 60 to 90
        // seconds after start.
        _nextInventoryAt = now.AddSeconds(_options.InitialInventoryDelaySeconds + RandomJitterSeconds(_options.InitialInventoryJitterSeconds));
        _nextPatchScanAt = GetNextPatchScan(now);
        _nextCommandPollAt = now;
        _nextSpoolFlushAt = now;

        _logger.LogInformation(
            "Lightweight CYRORIO agent {Version} starting; enrolled={Enrolled}; data={DataDirectory}",
            AgentVersion,
            _identity is not null,
            _options.ResolvedDataDirectory);

        // The linked source lets the worker stop the remaining loops when one loop ends by itself
        // while the host has not asked to stop.
        using var loopCancellation = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
        var loops = new[]
        {
            RunLoopAsync("heartbeat and enrollment", RunHeartbeatIterationAsync, loopCancellation.Token),
            RunLoopAsync("inventory and patch", RunInventoryIterationAsync, loopCancellation.Token),
            RunLoopAsync("command", RunCommandIterationAsync, loopCancellation.Token),
            RunLoopAsync("spool flush", RunSpoolFlushIterationAsync, loopCancellation.Token)
        };

        // If a loop finished while the host is still running, cancel the others so that WhenAll
        // below can complete.
        var firstCompleted = await Task.WhenAny(loops).ConfigureAwait(false);
        if (!stoppingToken.IsCancellationRequested)
        {
            loopCancellation.Cancel();
        }

        // Iteration handlers let only OutOfMemoryException escape a loop. If a loop faulted,
        // awaiting WhenAll rethrows that exception.
        await Task.WhenAll(loops).ConfigureAwait(false);
        // A loop that returned normally without a host stop is turned into an exception, so the
        // service fails visibly instead of running with a loop missing.
        if (!stoppingToken.IsCancellationRequested && firstCompleted.IsCompletedSuccessfully)
        {
            throw new InvalidOperationException("An agent worker loop stopped unexpectedly.");
        }
    }

    /// <summary>
    /// Calls the iteration repeatedly with a one-second pause between calls. Iteration exceptions
    /// are logged and the loop carries on. Cancellation during shutdown ends the loop, and the
    /// outer catch absorbs the cancellation thrown by Task.Delay, so the task completes
    /// successfully on stop.
    /// </summary>
    private async Task RunLoopAsync(string loopName, Func<CancellationToken, Task> iteration, CancellationToken stoppingToken)
    {
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    await iteration(stoppingToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception exception) when (exception is not OutOfMemoryException)
                {
                    _logger.LogError(exception, "Agent {LoopName} loop iteration failed; the loop will continue", loopName);
                }

                // The delay runs through the TimeProvider, so an injected clock drives the
                // schedule. The pause also limits a repeatedly failing iteration to about one log
                // entry per second.
                await Task.Delay(TimeSpan.FromSeconds(1), _timeProvider, stoppingToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
    }

    private async Task RunHeartbeatIterationAsync(CancellationToken cancellationToken)
    {
        var now = _timeProvider.GetUtcNow();

        // Enrollment is tried only while unenrolled and the backoff allows it. A success sets
        // _identity in this same tick, so the telemetry below can be published at once.
        if (_identity is null && _backoff.CanAttempt(now))
        {
            await TryEnrollAsync(now, cancellationToken).ConfigureAwait(false);
        }

        MetricSampleDto? sample = null;
        // Metrics are collected on schedule even before enrollment, but they are published only
        // once an identity exists. Samples taken while unenrolled are discarded.
        if (now >= _nextCollectionAt)
        {
            sample = _metricsCollector.Collect(now);
            if (_identity is not null)
            {
                await PublishTelemetryAsync(sample, now, cancellationToken).ConfigureAwait(false);
            }
            // Example: an interval of 60 with a jitter of 10 gives the next collection 60 to 70
            // seconds from now.
            _nextCollectionAt = now.AddSeconds(_options.CollectionIntervalSeconds + RandomJitterSeconds(_options.CollectionJitterSeconds));
        }

        if (_identity is not null && now >= _nextHeartbeatAt)
        {
            // Reuses this tick's sample when one was taken, and otherwise collects a fresh one for
            // its uptime and working-set values.
            sample ??= _metricsCollector.Collect(now);
            await PublishHeartbeatAsync(sample, now, cancellationToken).ConfigureAwait(false);
            _nextHeartbeatAt = now.AddSeconds(_options.HeartbeatIntervalSeconds);
        }
    }

    private async Task RunInventoryIterationAsync(CancellationToken cancellationToken)
    {
        var now = _timeProvider.GetUtcNow();
        // Runs when either inventory or the patch scan is due. A due patch scan alone therefore
        // triggers a full inventory collection.
        if (_identity is null || (now < _nextInventoryAt && now < _nextPatchScanAt))
        {
            return;
        }

        await _inventoryGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The time is read again after waiting on the gate, because a command-driven refresh
            // may have held it for a while.
            var current = _timeProvider.GetUtcNow();
            var patchScanDue = current >= _nextPatchScanAt;
            // The patch window gates only the potentially disruptive scan.
            var includePatchScan = patchScanDue && IsInPatchWindow(current);
            await CollectAndPublishInventoryCoreAsync(includePatchScan, cancellationToken).ConfigureAwait(false);

            var finished = _timeProvider.GetUtcNow();
            // Scheduled from the finish time, not the start. Example: with 24 hours, the next
            // inventory comes 24 hours to 24 hours 5 minutes after this one finished.
            _nextInventoryAt = finished.AddHours(_options.InventoryIntervalHours).AddSeconds(RandomJitterSeconds(300));
            // Once the patch scan was due, move it to a future in-window time.
            if (patchScanDue)
            {
                // Basing the search one minute past the finish makes the new time fall strictly
                // later than that minute, so the scan cannot be rescheduled into the run that just
                // ended.
                _nextPatchScanAt = GetNextPatchScan(finished.AddMinutes(1));
            }
        }
        finally
        {
            _inventoryGate.Release();
        }
    }

    private async Task RunCommandIterationAsync(CancellationToken cancellationToken)
    {
        var now = _timeProvider.GetUtcNow();
        if (_identity is null || !_backoff.CanAttempt(now) || now < _nextCommandPollAt)
        {
            return;
        }

        await PollCommandsAsync(now, cancellationToken).ConfigureAwait(false);
        // Measured after polling and execution finish, so a long-running command pushes back the
        // next poll. At most one command runs per poll.
        _nextCommandPollAt = _timeProvider.GetUtcNow().AddSeconds(_options.CommandPollIntervalSeconds);
    }

    private async Task RunSpoolFlushIterationAsync(CancellationToken cancellationToken)
    {
        var now = _timeProvider.GetUtcNow();
        if (_identity is null || !_backoff.CanAttempt(now) || now < _nextSpoolFlushAt)
        {
            return;
        }

        await FlushSpoolAsync(now, cancellationToken).ConfigureAwait(false);
        // Flushing retries on a fixed 10-second spacing, subject to the shared backoff.
        _nextSpoolFlushAt = _timeProvider.GetUtcNow().AddSeconds(10);
    }

    private async Task TryEnrollAsync(DateTimeOffset now, CancellationToken cancellationToken)
    {
        // A missing token is recorded as a backoff failure, so the warning repeats at the backoff
        // pace rather than every second.
        if (string.IsNullOrWhiteSpace(_options.EnrollmentToken))
        {
            var delay = _backoff.MarkFailed(now);
            _logger.LogWarning("The agent is not enrolled and Agent:EnrollmentToken is empty; retrying in {Delay}", delay);
            return;
        }

        var publicKey = await _identityStore.GetOrCreatePublicKeyPemAsync(cancellationToken).ConfigureAwait(false);
        var request = new EnrollmentRequest(
            _options.EnrollmentToken,
            Environment.MachineName,
            _inventoryCollector.GetOperatingSystemName(),
            Environment.OSVersion.Version.ToString(),
            AgentVersion,
            publicKey);

        var response = await _apiClient.EnrollAsync(request, cancellationToken).ConfigureAwait(false);
        // A null response counts as a failed enrollment and delays the next attempt through the
        // backoff.
        if (response is null)
        {
            var delay = _backoff.MarkFailed(now);
            _logger.LogWarning("Enrollment failed; retrying in {Delay}", delay);
            return;
        }

        // The saved identity becomes active immediately. The other loops see it through the
        // volatile field on their next tick.
        _identity = await _identityStore.SaveEnrollmentAsync(response, cancellationToken).ConfigureAwait(false);
        if (!WindowsAgentRegistryConfiguration.TryDeleteEnrollmentToken())
        {
            // Keep the new identity even if ACL maintenance failed. The warning makes
            // the broken installer ACL visible so an operator can remove the bootstrap value.
            _logger.LogWarning("Enrollment succeeded, but LocalService could not delete the bootstrap token from HKLM; fix the installer registry ACL and remove it manually");
        }
        // Resets the shared backoff so command polling and flushing start without waiting.
        _backoff.MarkSucceeded();
        _logger.LogInformation("Agent enrolled as device {DeviceId}", _identity.DeviceId);
    }

    private async Task PublishHeartbeatAsync(MetricSampleDto sample, DateTimeOffset now, CancellationToken cancellationToken)
    {
        if (_identity is null)
        {
            return;
        }

        var request = new HeartbeatRequest(
            _identity.DeviceId,
            now,
            AgentVersion,
            LoggedOnUserProvider.GetActiveConsoleUser(),
            sample.UptimeSeconds,
            sample.AgentWorkingSetBytes);
        // When a direct send is skipped or fails, the heartbeat is spooled and sent later with its
        // original timestamp.
        await SendOrSpoolAsync(AgentSpoolKind.Heartbeat, request, now, cancellationToken).ConfigureAwait(false);
    }

    private async Task PublishTelemetryAsync(MetricSampleDto sample, DateTimeOffset now, CancellationToken cancellationToken)
    {
        if (_identity is null)
        {
            return;
        }

        // A batch of one sample per collection.
        var request = new TelemetryBatchRequest(_identity.DeviceId, [sample]);
        await SendOrSpoolAsync(AgentSpoolKind.Telemetry, request, now, cancellationToken).ConfigureAwait(false);
    }

    private async Task CollectAndPublishInventoryCoreAsync(bool includePatchScan, CancellationToken cancellationToken)
    {
        if (_identity is null)
        {
            return;
        }

        var snapshot = await _inventoryCollector.CollectAsync(includePatchScan, cancellationToken).ConfigureAwait(false);
        var request = new InventoryReportRequest(_identity.DeviceId, snapshot.Hardware, snapshot.Software, snapshot.Patches);
        // The time is taken after collection, because collection with a patch scan can take long,
        // and the backoff check should use the current time.
        await SendOrSpoolAsync(AgentSpoolKind.Inventory, request, _timeProvider.GetUtcNow(), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Used by the InventoryRefresh command. It never includes a patch scan and leaves the
    /// scheduled inventory and patch times unchanged.
    /// </summary>
    private async Task RefreshInventoryAsync(CancellationToken cancellationToken)
    {
        await _inventoryGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await CollectAndPublishInventoryCoreAsync(false, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _inventoryGate.Release();
        }
    }

    private async Task SendOrSpoolAsync<T>(AgentSpoolKind kind, T payload, DateTimeOffset now, CancellationToken cancellationToken)
    {
        var envelope = AgentSpoolEnvelope.Create(kind, payload);

        // A direct send is tried only when enrolled and the backoff allows it. A failed send marks
        // the backoff and falls through to spooling.
        if (_identity is not null && _backoff.CanAttempt(now))
        {
            var sent = await _apiClient.SendSpoolEnvelopeAsync(_identity, envelope, cancellationToken).ConfigureAwait(false);
            if (sent)
            {
                _backoff.MarkSucceeded();
                return;
            }

            _backoff.MarkFailed(now);
        }

        // If the spool rejects the entry, it is not kept anywhere and only the error log remains.
        var enqueued = await _spool.EnqueueAsync(envelope, cancellationToken).ConfigureAwait(false);
        if (!enqueued)
        {
            _logger.LogError("A {Kind} spool entry exceeded the configured {MaximumBytes} byte cap", kind, _spool.MaximumBytes);
        }
    }

    private async Task FlushSpoolAsync(DateTimeOffset now, CancellationToken cancellationToken)
    {
        if (_identity is null || _spool.LengthBytes == 0)
        {
            return;
        }

        // Separates "nothing was tried" from "every attempted send failed", so an empty drain does
        // not count as a failure.
        var attempted = false;
        var sent = await _spool.DrainAsync(
            async (envelope, token) =>
            {
                attempted = true;
                return await _apiClient.SendSpoolEnvelopeAsync(_identity, envelope, token).ConfigureAwait(false);
            },
            100,
            cancellationToken).ConfigureAwait(false);

        // Any delivered entry resets the backoff. A failure is marked only when sends were
        // attempted and none succeeded.
        if (sent > 0)
        {
            _backoff.MarkSucceeded();
            _logger.LogDebug("Flushed {Count} offline spool entries", sent);
        }
        else if (attempted)
        {
            _backoff.MarkFailed(now);
        }
    }

    private async Task PollCommandsAsync(DateTimeOffset now, CancellationToken cancellationToken)
    {
        if (_identity is null)
        {
            return;
        }

        var leases = await _apiClient.LeaseCommandsAsync(_identity, cancellationToken).ConfigureAwait(false);
        // Null means the lease request failed. An empty list means there is no work and still
        // counts as a success.
        if (leases is null)
        {
            _backoff.MarkFailed(now);
            return;
        }

        _backoff.MarkSucceeded();
        if (leases.Count > 1)
        {
            _logger.LogWarning("The command lease returned {Count} commands despite a one-command limit; only the first lease will execute", leases.Count);
        }

        if (leases.Count > 0)
        {
            await ExecuteCommandAsync(leases[0], cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task ExecuteCommandAsync(AgentCommandEnvelope command, CancellationToken cancellationToken)
    {
        if (_identity is null)
        {
            return;
        }

        // Rejected commands are reported as final results with exit code -1 and are not journaled,
        // so a corrected resend can still run.
        var validation = CommandValidator.Validate(command, _identity.DeviceId, _timeProvider.GetUtcNow());
        if (!validation.IsValid)
        {
            var invalidResult = new AgentCommandResult(
                command.CommandId,
                _identity.DeviceId,
                validation.RejectionState,
                _timeProvider.GetUtcNow(),
                -1,
                null,
                validation.Error);
            await SendFinalResultAsync(command, invalidResult, false, cancellationToken).ConfigureAwait(false);
            return;
        }

        var journalEntry = await _completionJournal.FindAsync(command.IdempotencyKey, cancellationToken).ConfigureAwait(false);
        if (journalEntry is not null)
        {
            // Reusing a key with a different payload hash (compared case-insensitively) or a
            // different command id is reported as a failure. Otherwise the stored result is
            // replayed with a fresh timestamp and the command is not run again.
            var replayedResult = !string.Equals(journalEntry.PayloadHash, command.PayloadHash, StringComparison.OrdinalIgnoreCase)
                || journalEntry.Result.CommandId != command.CommandId
                ? new AgentCommandResult(
                    command.CommandId,
                    command.DeviceId,
                    JobState.Failed,
                    _timeProvider.GetUtcNow(),
                    -1,
                    null,
                    "The idempotency key was previously used by a different command.")
                : journalEntry.Result with { OccurredAt = _timeProvider.GetUtcNow() };
            await SendFinalResultAsync(command, replayedResult, false, cancellationToken).ConfigureAwait(false);
            return;
        }

        // Accepted and then Running are sent directly. Their send outcome is ignored and they are
        // never spooled.
        await SendTransientStatusAsync(command, JobState.Accepted, cancellationToken).ConfigureAwait(false);
        await SendTransientStatusAsync(command, JobState.Running, cancellationToken).ConfigureAwait(false);

        AgentCommandResult result;
        // Inventory refresh is handled inside the agent. Every other kind goes to the command
        // executor.
        if (command.Kind == JobKind.InventoryRefresh)
        {
            await RefreshInventoryAsync(cancellationToken).ConfigureAwait(false);
            result = new AgentCommandResult(command.CommandId, command.DeviceId, JobState.Succeeded, _timeProvider.GetUtcNow(), 0, "Inventory was refreshed.", null);
        }
        else
        {
            result = await _commandExecutor.ExecuteAsync(command, cancellationToken).ConfigureAwait(false);
        }

        await SendFinalResultAsync(command, result, true, cancellationToken).ConfigureAwait(false);
    }

    private async Task SendTransientStatusAsync(AgentCommandEnvelope command, JobState state, CancellationToken cancellationToken)
    {
        if (_identity is null)
        {
            return;
        }

        var result = new AgentCommandResult(command.CommandId, command.DeviceId, state, _timeProvider.GetUtcNow(), 0, null, null);
        await _apiClient.SendCommandResultAsync(_identity, result, cancellationToken).ConfigureAwait(false);
    }

    private async Task SendFinalResultAsync(AgentCommandEnvelope command, AgentCommandResult result, bool recordCompletion, CancellationToken cancellationToken)
    {
        if (_identity is null)
        {
            return;
        }

        if (recordCompletion)
        {
            // The journal is written before the send. Even if both the send and the spooling fail,
            // a later lease with the same key replays the result instead of running the command
            // again.
            await _completionJournal.RecordAsync(command.IdempotencyKey, command.PayloadHash, result, cancellationToken).ConfigureAwait(false);
        }

        var sent = await _apiClient.SendCommandResultAsync(_identity, result, cancellationToken).ConfigureAwait(false);
        if (!sent)
        {
            // An unsent final result is spooled as a CommandResult entry for the flush loop to
            // deliver. The backoff is not changed here.
            var enqueued = await _spool.EnqueueAsync(
                AgentSpoolEnvelope.Create(AgentSpoolKind.CommandResult, result),
                cancellationToken).ConfigureAwait(false);
            if (!enqueued)
            {
                _logger.LogCritical("Final result for command {CommandId} could not fit in the offline spool; the completion journal will prevent re-execution", result.CommandId);
            }
        }
    }

    /// <summary>
    /// Picks a random minute inside today's local window and moves it to tomorrow if that time has
    /// already passed. Example: with start 2 and end 5, the window is 180 minutes, so the candidate
    /// is 02:00 plus 0 to 179 minutes. At a local time of 10:00, it moves to the next day. When the
    /// end hour is not after the start hour, a 60-minute window from the start hour is used.
    /// </summary>
    private DateTimeOffset GetNextPatchScan(DateTimeOffset utcNow)
    {
        var localNow = TimeZoneInfo.ConvertTime(utcNow, TimeZoneInfo.Local);
        var startHour = _options.PatchWindowStartHour;
        var endHour = _options.PatchWindowEndHour;
        var windowMinutes = endHour > startHour ? (endHour - startHour) * 60 : 60;
        var candidate = new DateTimeOffset(localNow.Year, localNow.Month, localNow.Day, startHour, 0, 0, localNow.Offset)
            .AddMinutes(Random.Shared.Next(0, windowMinutes));
        if (candidate <= localNow)
        {
            candidate = candidate.AddDays(1);
        }

        return candidate.ToUniversalTime();
    }

    /// <summary>
    /// The end hour is exclusive. Example: with start 2 and end 5, local hours 2, 3 and 4 qualify.
    /// The method returns false whenever the end hour is not after the start hour.
    /// </summary>
    private bool IsInPatchWindow(DateTimeOffset utcNow)
    {
        var hour = TimeZoneInfo.ConvertTime(utcNow, TimeZoneInfo.Local).Hour;
        return _options.PatchWindowEndHour > _options.PatchWindowStartHour
            && hour >= _options.PatchWindowStartHour
            && hour < _options.PatchWindowEndHour;
    }

    /// <summary>
    /// Returns a whole number from 0 to maximum inclusive, and 0 when maximum is zero or negative.
    /// Example: a maximum of 30 yields 0 to 30 seconds.
    /// </summary>
    private static int RandomJitterSeconds(int maximum) =>
        maximum > 0 ? Random.Shared.Next(maximum + 1) : 0;
}
