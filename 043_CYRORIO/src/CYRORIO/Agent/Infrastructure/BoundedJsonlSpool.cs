using System.Text;
using System.Text.Json;

namespace Cyrorio.Agent.Infrastructure;

/// <summary>
/// Offline outbound queue: one JSON envelope per line, oldest first. Past the byte cap the oldest
/// lines are dropped; a torn last line is skipped on read. All access is serialized.
/// </summary>
public sealed class BoundedJsonlSpool
{
    private readonly string _path;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public BoundedJsonlSpool(string path, long maximumBytes)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maximumBytes);
        _path = Path.GetFullPath(path);
        MaximumBytes = maximumBytes;
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
    }

    public long MaximumBytes { get; }

    public long LengthBytes => File.Exists(_path) ? new FileInfo(_path).Length : 0;

    /// <returns>False when the entry alone exceeds the cap and was dropped.</returns>
    public async Task<bool> EnqueueAsync(AgentSpoolEnvelope envelope, CancellationToken cancellationToken)
    {
        var line = JsonSerializer.Serialize(envelope, AgentSpoolEnvelope.JsonOptions) + "\n";
        if (Encoding.UTF8.GetByteCount(line) > MaximumBytes) return false;
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await File.AppendAllTextAsync(_path, line, cancellationToken).ConfigureAwait(false);
            if (LengthBytes > MaximumBytes)
            {
                // Keep the newest lines that fit.
                var kept = new List<string>();
                long total = 0;
                foreach (var existing in (await File.ReadAllLinesAsync(_path, cancellationToken).ConfigureAwait(false)).Reverse())
                {
                    total += Encoding.UTF8.GetByteCount(existing) + 1;
                    if (total > MaximumBytes) break;
                    kept.Insert(0, existing);
                }
                await ReplaceAsync(kept, cancellationToken).ConfigureAwait(false);
            }
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Sends up to maxEntries envelopes oldest first and stops at the first failed send; only the
    /// sent entries (and unreadable lines) are removed.
    /// </summary>
    public async Task<int> DrainAsync(
        Func<AgentSpoolEnvelope, CancellationToken, Task<bool>> send,
        int maxEntries,
        CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (!File.Exists(_path)) return 0;
            var lines = await File.ReadAllLinesAsync(_path, cancellationToken).ConfigureAwait(false);
            var removed = 0;
            var sent = 0;
            while (removed < lines.Length && sent < maxEntries)
            {
                AgentSpoolEnvelope? envelope = null;
                try
                {
                    envelope = JsonSerializer.Deserialize<AgentSpoolEnvelope>(lines[removed], AgentSpoolEnvelope.JsonOptions);
                }
                catch (JsonException)
                {
                }

                if (envelope is not null)
                {
                    if (!await send(envelope, cancellationToken).ConfigureAwait(false)) break;
                    sent++;
                }
                removed++;
            }

            if (removed > 0) await ReplaceAsync(lines.Skip(removed), cancellationToken).ConfigureAwait(false);
            return sent;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task ReplaceAsync(IEnumerable<string> lines, CancellationToken cancellationToken)
    {
        // Written beside the spool and moved over it, so a crash leaves either the old or the new file.
        var temporaryPath = _path + ".tmp";
        await File.WriteAllTextAsync(temporaryPath, string.Concat(lines.Select(static line => line + "\n")), cancellationToken).ConfigureAwait(false);
        File.Move(temporaryPath, _path, overwrite: true);
    }
}
