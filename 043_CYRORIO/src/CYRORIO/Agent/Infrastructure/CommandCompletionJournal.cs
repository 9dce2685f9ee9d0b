/*
 * Keeps a newline-delimited JSON ledger of completed commands, keyed by idempotency key, and
 * mirrors it in an in-memory dictionary. Both public methods take one semaphore, load the file on
 * first use, and then either look up a key or record a new one. A new record is appended as one
 * line when the entry and byte caps allow it. Otherwise the file is rewritten by compaction, which
 * keeps the newest entries within a three-quarter headroom target. Loading skips unparsable lines.
 * When the file is over the byte cap, loading reads only its last maximumBytes bytes and then
 * compacts.
 */
using System.Text.Json;
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Infrastructure;

public sealed record CommandJournalEntry(
    string IdempotencyKey,
    string PayloadHash,
    AgentCommandResult Result,
    DateTimeOffset RecordedAt);

/// <summary>
/// Durable command ledger. A delivered idempotency key is persisted with its
/// terminal result before acknowledgement, allowing broker replays to return
/// the exact prior result after a restart without duplicate side effects.
/// </summary>
public sealed class CommandCompletionJournal
{
    /// <summary>
    /// Compaction aims at three quarters of each cap so later appends have room before the next
    /// rewrite, e.g. 1,000 entries become 750 and 8 MiB becomes 6 MiB.
    /// </summary>
    private const int TrimWatermarkDivisor = 4;

    private static readonly JsonSerializerOptions JsonOptions =
        new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Each record ends with one LF byte, so the file holds one JSON object per line, as
    /// ReadLineAsync reads it back.
    /// </summary>
    private static readonly byte[] NewLine = "\n"u8.ToArray();

    private readonly string _path;
    private readonly int _maximumEntries;
    private readonly long _maximumBytes;
    /// <summary>
    /// Guards _entries, _loaded and the file together; it is held across awaited I/O, which a lock
    /// statement cannot span.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Ordinal keys, so two keys that differ only in case are separate entries.
    /// </summary>
    private readonly Dictionary<string, CommandJournalEntry> _entries =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Set only after a load finishes; if loading throws, it stays false and the next call tries
    /// again.
    /// </summary>
    private bool _loaded;

    public CommandCompletionJournal(
        string path,
        int maximumEntries = 1_000,
        long maximumBytes = 8L * 1024 * 1024)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maximumEntries);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maximumBytes);

        _path = path;
        _maximumEntries = maximumEntries;
        _maximumBytes = maximumBytes;

        // Creating the parent directory here lets both the journal and the sibling .tmp file be
        // created later; CreateDirectory does nothing when the directory exists.
        var directory = Path.GetDirectoryName(Path.GetFullPath(path));
        Directory.CreateDirectory(directory!);
    }

    public async Task<CommandJournalEntry?> FindAsync(
        string idempotencyKey,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(idempotencyKey);

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);
            // Returns null for unknown keys, including keys that compaction has dropped.
            return _entries.GetValueOrDefault(idempotencyKey);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<bool> RecordAsync(
        string idempotencyKey,
        string payloadHash,
        AgentCommandResult result,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(idempotencyKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(payloadHash);
        ArgumentNullException.ThrowIfNull(result);

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);
            if (_entries.TryGetValue(idempotencyKey, out var existing))
            {
                // Hashes compare case-insensitively, so upper- and lower-case hex of one digest
                // match; a key is also tied to a single command id.
                if (!string.Equals(
                        existing.PayloadHash,
                        payloadHash,
                        StringComparison.OrdinalIgnoreCase)
                    || existing.Result.CommandId != result.CommandId)
                {
                    throw new InvalidOperationException(
                        "An idempotency key was reused for a different command or payload.");
                }

                return false; // Exact replay: no duplicate event required.
            }

            var entry = new CommandJournalEntry(
                idempotencyKey,
                payloadHash,
                result,
                DateTimeOffset.UtcNow);
            var serialized = JsonSerializer.SerializeToUtf8Bytes(entry, JsonOptions);
            var recordLength = (long)serialized.Length + NewLine.Length;
            // A single record bigger than the whole cap could never fit, so it is rejected before
            // any write and the key stays unrecorded.
            if (recordLength > _maximumBytes)
                throw new InvalidDataException(
                    "A command completion exceeds the journal byte cap.");

            // The real file size is used, so bytes from skipped malformed lines count against the
            // cap too.
            var currentLength = File.Exists(_path)
                ? new FileInfo(_path).Length
                : 0L;
            // The subtraction form avoids adding to the length; e.g. with an 8,388,608-byte cap, a
            // 400-byte record and a file of 8,388,300 bytes, 8,388,300 > 8,388,208, so compaction
            // runs.
            if (_entries.Count >= _maximumEntries
                || currentLength > _maximumBytes - recordLength)
            {
                // The new entry joins compaction as the newest candidate, and compaction rebuilds
                // _entries from what it wrote, so no separate Add is needed here.
                await CompactAsync(entry, useHeadroom: true, cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                // The file is written before the dictionary is updated, so a failed write leaves
                // memory unchanged and the key unrecorded.
                await AppendAsync(serialized, cancellationToken).ConfigureAwait(false);
                _entries.Add(idempotencyKey, entry);
            }

            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task EnsureLoadedAsync(CancellationToken cancellationToken)
    {
        if (_loaded) return;

        if (File.Exists(_path))
        {
            var fileInfo = new FileInfo(_path);
            var truncated = fileInfo.Length > _maximumBytes;
            await using (var stream = new FileStream(
                             _path,
                             FileMode.Open,
                             FileAccess.Read,
                             FileShare.ReadWrite,
                             bufferSize: 4 * 1024,
                             FileOptions.SequentialScan | FileOptions.Asynchronous))
            {
                if (truncated)
                    stream.Seek(-_maximumBytes, SeekOrigin.End);

                using var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true);
                if (truncated)
                    await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false);

                // A later line with the same key replaces the earlier one.
                while (await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false) is { } line)
                {
                    try
                    {
                        var entry = JsonSerializer.Deserialize<CommandJournalEntry>(line, JsonOptions);
                        if (entry is not null)
                            _entries[entry.IdempotencyKey] = entry;
                    }
                    catch (JsonException)
                    {
                        // A crash may leave one malformed trailing write. Ignore
                        // the record without preventing the rest of the journal.
                    }
                }
            }

            // Rewrites an oversized or overfull file so that both counts fall back under the
            // headroom targets before any lookup is served.
            if (truncated || _entries.Count > _maximumEntries)
            {
                await CompactAsync(null, useHeadroom: true, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        _loaded = true;
    }

    private async Task AppendAsync(byte[] serialized, CancellationToken cancellationToken)
    {
        await using var stream = new FileStream(
            _path,
            FileMode.Append,
            FileAccess.Write,
            FileShare.Read,
            bufferSize: 4 * 1024,
            FileOptions.WriteThrough | FileOptions.Asynchronous);

        // Joining the record and its newline into one buffer writes them in a single call.
        var record = new byte[serialized.Length + NewLine.Length];
        serialized.CopyTo(record, 0);
        NewLine.CopyTo(record, serialized.Length);
        await stream.WriteAsync(record, cancellationToken).ConfigureAwait(false);
    }

    private async Task CompactAsync(
        CommandJournalEntry? additionalEntry,
        bool useHeadroom,
        CancellationToken cancellationToken)
    {
        // The arithmetic uses long, so large caps do not overflow; Max keeps at least one slot,
        // e.g. a cap of 1 gives 1*3/4 = 0, which is raised to 1.
        var compactMaximumEntries = useHeadroom
            ? Math.Max(1, (int)(_maximumEntries * (TrimWatermarkDivisor - 1L) / TrimWatermarkDivisor))
            : _maximumEntries;
        var compactMaximumBytes = useHeadroom
            ? _maximumBytes - (_maximumBytes / TrimWatermarkDivisor)
            : _maximumBytes;
        // Sorting newest first lets Take keep the most recent entries; a prepended new entry
        // counts as newest whatever its timestamp.
        IEnumerable<CommandJournalEntry> candidateEntries = _entries.Values
            .OrderByDescending(entry => entry.RecordedAt);
        if (additionalEntry is not null)
            candidateEntries = candidateEntries.Prepend(additionalEntry);

        var selected = candidateEntries
            .Take(compactMaximumEntries)
            .ToArray();

        var retained = new List<CommandJournalEntry>(selected.Length);
        long retainedBytes = 0;
        foreach (var entry in selected)
        {
            var recordLength = (long)JsonSerializer.SerializeToUtf8Bytes(entry, JsonOptions)
                                       .Length
                + NewLine.Length;
            // An entry too large for the full cap is skipped, and the scan goes on with older
            // entries.
            if (recordLength > _maximumBytes)
                continue;
            // The first kept entry is admitted even if it exceeds the headroom target, since it is
            // within the full cap; the check is written as a subtraction to avoid adding.
            if (retained.Count > 0 && retainedBytes > compactMaximumBytes - recordLength)
                break; // Preserve the newest contiguous entries.

            retained.Add(entry);
            retainedBytes += recordLength;
        }

        // Written oldest first, so the file keeps the same chronological order that appends
        // produce.
        var orderedRetained = retained
            .OrderBy(entry => entry.RecordedAt)
            .ToArray();
        var temporaryPath = _path + ".tmp";

        try
        {
            await using (var stream = new FileStream(
                           temporaryPath,
                           FileMode.Create,
                           FileAccess.Write,
                           FileShare.None,
                           bufferSize: 4 * 1024,
                           FileOptions.WriteThrough | FileOptions.Asynchronous))
            {
                foreach (var entry in orderedRetained)
                {
                    var serialized = JsonSerializer.SerializeToUtf8Bytes(entry, JsonOptions);
                    await stream.WriteAsync(serialized, cancellationToken)
                                .ConfigureAwait(false);
                    await stream.WriteAsync(NewLine, cancellationToken)
                                .ConfigureAwait(false);
                }

                // Throwing here leaves the old journal and the dictionary untouched; the finally
                // block removes the partial temporary file.
                if (stream.Length > _maximumBytes)
                    throw new InvalidDataException(
                        "The compacted completion journal exceeded its byte cap.");
            }

            // The journal is replaced only after the temporary stream is complete and disposed.
            File.Move(temporaryPath, _path, overwrite: true);

            // The dictionary is rebuilt only after the move succeeds, so memory matches what is on
            // disk.
            _entries.Clear();
            foreach (var entry in orderedRetained)
                _entries.Add(entry.IdempotencyKey, entry);
        }
        finally
        {
            // Cleans up after any failure; after a successful move the temporary path no longer
            // exists.
            if (File.Exists(temporaryPath))
                File.Delete(temporaryPath);
        }
    }
}
