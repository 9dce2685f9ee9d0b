using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Options;
using Cyrorio.Agent.Collectors;
using Cyrorio.Agent.Configuration;
using Cyrorio.Broker;
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Jobs;

/// <summary>
/// Runs leased jobs. Payloads: PowerShell {"script"}, EventLogQuery {"logName","query"?,"maxEvents"?}
/// (query is an event-log XPath); the other kinds take none. Each job is capped by
/// MaximumJobTimeoutSeconds (TimedOut) and each output stream by MaximumJobOutputBytes; list results are
/// JSON arrays of 004's DTOs, cut after the last element that fits.
/// </summary>
public sealed class AgentCommandExecutor(
    IOptions<AgentOptions> options,
    IInventoryCollector inventoryCollector,
    BrokerClient broker,
    TimeProvider timeProvider,
    ILogger<AgentCommandExecutor> logger) : IAgentCommandExecutor
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly AgentOptions _options = options.Value;

    public async Task<AgentCommandResult> ExecuteAsync(AgentCommandEnvelope command, CancellationToken cancellationToken)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeout.CancelAfter(TimeSpan.FromSeconds(_options.MaximumJobTimeoutSeconds));
        AgentCommandResult Result(JobState state, int exitCode, string? output, string? error) =>
            new(command.CommandId, command.DeviceId, state, timeProvider.GetUtcNow(), exitCode, output, error);
        try
        {
            var (exitCode, output, error) = command.Kind switch
            {
                JobKind.ProcessList => (0, CapJson(ListProcesses()), null),
                JobKind.ServiceList => (0, CapJson(ListServices()), null),
                JobKind.EventLogQuery => (0, CapJson(QueryEventLog(command.Payload)), null),
                JobKind.PatchScan => (0, CapJson(await ScanPatchesAsync(timeout.Token).ConfigureAwait(false)), null),
                JobKind.PowerShell => await RunPowerShellAsync(command.Payload, timeout.Token).ConfigureAwait(false),
                JobKind.Reboot => await RebootAsync(timeout.Token).ConfigureAwait(false),
                _ => throw new NotSupportedException($"Job kind {command.Kind} is not run by the executor.")
            };
            return Result(exitCode == 0 ? JobState.Succeeded : JobState.Failed, exitCode, output, error);
        }
        catch (OperationCanceledException) when (timeout.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            return Result(JobState.TimedOut, -1, null, $"The job exceeded {_options.MaximumJobTimeoutSeconds} seconds.");
        }
        catch (Exception exception) when (exception is not OperationCanceledException and not OutOfMemoryException)
        {
            logger.LogWarning("{Kind} job {CommandId} failed: {Error}", command.Kind, command.CommandId, exception.Message);
            return Result(JobState.Failed, -1, null, Cap($"{exception.GetType().Name}: {exception.Message}"));
        }
    }

    private static IEnumerable<ProcessInfoDto> ListProcesses()
    {
        var now = DateTime.Now;
        foreach (var process in Process.GetProcesses().OrderBy(static process => process.Id))
        {
            using (process)
            {
                ProcessInfoDto dto;
                try
                {
                    var started = process.StartTime;
                    var cpu = process.TotalProcessorTime.TotalSeconds / Math.Max(1, (now - started).TotalSeconds) / Environment.ProcessorCount * 100;
                    dto = new(process.Id, process.ProcessName, string.Empty, Math.Round(cpu, 2), process.WorkingSet64, started.ToUniversalTime());
                }
                catch (Exception exception) when (exception is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException)
                {
                    // Exited meanwhile, or its times are not readable by this account.
                    dto = new(process.Id, process.ProcessName, string.Empty, 0, 0, null);
                }
                yield return dto;
            }
        }
    }

    private static IEnumerable<ServiceInfoDto> ListServices()
    {
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("ServiceList needs the Windows service manager.");
        using var searcher = new ManagementObjectSearcher("SELECT Name, DisplayName, State, StartMode, StartName FROM Win32_Service");
        return searcher.Get().Cast<ManagementObject>()
            .Select(static service => new ServiceInfoDto(
                service["Name"]?.ToString() ?? string.Empty,
                service["DisplayName"]?.ToString() ?? string.Empty,
                service["State"]?.ToString() ?? string.Empty,
                service["StartMode"]?.ToString() ?? string.Empty,
                service["StartName"]?.ToString() ?? string.Empty))
            .ToList();
    }

    private static IEnumerable<EventLogEntryDto> QueryEventLog(JsonElement payload)
    {
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("EventLogQuery needs the Windows event log.");
        var logName = GetString(payload, "logName") ?? "System";
        var maxEvents = payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty("maxEvents", out var max) ? Math.Clamp(max.GetInt32(), 1, 1000) : 100;
        var query = new EventLogQuery(logName, PathType.LogName, GetString(payload, "query") ?? "*") { ReverseDirection = true };
        using var reader = new EventLogReader(query);
        var entries = new List<EventLogEntryDto>();
        for (var record = reader.ReadEvent(); record is not null && entries.Count < maxEvents; record = reader.ReadEvent())
        {
            using (record)
            {
                entries.Add(new EventLogEntryDto(
                    record.RecordId ?? 0,
                    record.TimeCreated is { } created ? new DateTimeOffset(created) : DateTimeOffset.MinValue,
                    record.LogName,
                    record.ProviderName,
                    record.Id,
                    record.LevelDisplayName ?? record.Level?.ToString() ?? string.Empty,
                    record.FormatDescription() ?? string.Empty));
            }
        }
        return entries;
    }

    private async Task<IReadOnlyList<PatchStatusDto>> ScanPatchesAsync(CancellationToken cancellationToken)
    {
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("PatchScan needs the Windows Update agent.");
        return (await inventoryCollector.CollectAsync(true, cancellationToken).ConfigureAwait(false)).Patches;
    }

    private async Task<(int, string?, string?)> RunPowerShellAsync(JsonElement payload, CancellationToken cancellationToken)
    {
        if (!_options.EnablePowerShellJobs) throw new InvalidOperationException("PowerShell jobs are disabled (Agent:EnablePowerShellJobs).");
        var script = GetString(payload, "script") ?? throw new ArgumentException("The PowerShell payload has no script.");
        var start = new ProcessStartInfo(OperatingSystem.IsWindows() ? "powershell.exe" : "pwsh")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        foreach (var argument in new[] { "-NoLogo", "-NoProfile", "-NonInteractive", "-EncodedCommand", Convert.ToBase64String(Encoding.Unicode.GetBytes(script)) })
            start.ArgumentList.Add(argument);
        using var process = Process.Start(start)!;
        var output = ReadCappedAsync(process.StandardOutput);
        var error = ReadCappedAsync(process.StandardError);
        try
        {
            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            throw;
        }
        return (process.ExitCode, await output.ConfigureAwait(false), NullIfEmpty(await error.ConfigureAwait(false)));
    }

    private async Task<(int, string?, string?)> RebootAsync(CancellationToken cancellationToken)
    {
        if (!_options.EnableRebootJobs) throw new InvalidOperationException("Reboot jobs are disabled (Agent:EnableRebootJobs).");
        var reply = await broker.RequestAsync("Reboot", TimeSpan.FromSeconds(_options.BrokerConnectTimeoutSeconds), cancellationToken).ConfigureAwait(false);
        return reply.Succeeded ? (0, "Reboot requested.", null) : (1, null, reply.Error);
    }

    /// <summary>Reads the whole stream (so the child never blocks) but keeps only the byte cap.</summary>
    private async Task<string> ReadCappedAsync(StreamReader reader)
    {
        var kept = new StringBuilder();
        var buffer = new char[4096];
        int read;
        while ((read = await reader.ReadAsync(buffer).ConfigureAwait(false)) > 0)
        {
            if (kept.Length <= _options.MaximumJobOutputBytes) kept.Append(buffer, 0, read);
        }
        return Cap(kept.ToString());
    }

    private string CapJson<T>(IEnumerable<T> items)
    {
        var json = new StringBuilder("[");
        var bytes = 2;
        foreach (var item in items)
        {
            var element = (bytes > 2 ? "," : string.Empty) + JsonSerializer.Serialize(item, JsonOptions);
            bytes += Encoding.UTF8.GetByteCount(element);
            if (bytes > _options.MaximumJobOutputBytes) break;
            json.Append(element);
        }
        return json.Append(']').ToString();
    }

    private string Cap(string text)
    {
        if (Encoding.UTF8.GetByteCount(text) <= _options.MaximumJobOutputBytes) return text;
        var bytes = Encoding.UTF8.GetBytes(text);
        var length = _options.MaximumJobOutputBytes;
        // Step back to a character boundary.
        while (length > 0 && (bytes[length] & 0xC0) == 0x80) length--;
        return Encoding.UTF8.GetString(bytes, 0, length);
    }

    private static string? GetString(JsonElement payload, string name) =>
        payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    private static string? NullIfEmpty(string text) => text.Length == 0 ? null : text;
}
