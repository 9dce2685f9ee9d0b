using System.Text.Json;
using Cyrorio.Updater.Security;

namespace Cyrorio.Updater.Infrastructure;

/// <summary>
/// One strict version in a small file, which only ever moves upwards.
/// </summary>
public sealed class VersionStateStore(string path)
{
    public async Task<Version?> ReadAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        var text = (await File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false)).TrimEnd('\r', '\n');
        return StrictVersion.TryParse(text, out var version)
            ? version
            : throw new UpdateSecurityException($"The version state file '{path}' is invalid.");
    }

    public async Task TryAdvanceAsync(Version version, CancellationToken cancellationToken)
    {
        var stored = await ReadAsync(cancellationToken).ConfigureAwait(false);
        if (stored is null || version > stored)
        {
            await AtomicFile.WriteAllTextAsync(path, StrictVersion.Format(version), cancellationToken).ConfigureAwait(false);
        }
    }
}

/// <summary>The staged update that awaits application.</summary>
public sealed record PendingUpdate(string Version, string PackageSha256, long PackageLength, DateTimeOffset StagedAt);

public sealed class PendingUpdateStore(string path)
{
    public async Task<PendingUpdate?> ReadAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<PendingUpdate>(stream, JsonSerializerOptions.Web, cancellationToken).ConfigureAwait(false);
    }

    public Task SaveAsync(Version version, Sha256Value packageSha256, long packageLength, DateTimeOffset stagedAt, CancellationToken cancellationToken) =>
        AtomicFile.WriteAllTextAsync(
            path,
            JsonSerializer.Serialize(new PendingUpdate(StrictVersion.Format(version), packageSha256.Hex, packageLength, stagedAt), JsonSerializerOptions.Web),
            cancellationToken);

    public Task DeleteAsync(CancellationToken cancellationToken)
    {
        File.Delete(path);
        return Task.CompletedTask;
    }
}

public static class AtomicFile
{
    /// <summary>Writes a sibling temporary file and moves it over the target.</summary>
    public static async Task WriteAllTextAsync(string path, string text, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var temporary = path + ".tmp";
        await File.WriteAllTextAsync(temporary, text, cancellationToken).ConfigureAwait(false);
        File.Move(temporary, path, overwrite: true);
    }

    public static void TryDeleteFile(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
    }
}
