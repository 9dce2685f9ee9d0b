using System.IO.Compression;
using Microsoft.Extensions.Options;
using Cyrorio.Updater.Configuration;
using Cyrorio.Updater.Security;

namespace Cyrorio.Updater.Infrastructure;

public sealed record StagedPackage(Version Version, Sha256Value PackageSha256, string Directory);

/// <summary>
/// Extracts a verified archive to StagingRoot\&lt;version&gt; and writes the version and package hash
/// markers the applicator checks. Entries that would land outside that folder are refused.
/// </summary>
public sealed class ZipPackageStager(IOptions<UpdaterOptions> options)
{
    private readonly UpdaterOptions _options = options.Value;

    public async Task<StagedPackage> StageAsync(string zipPath, Version version, Sha256Value packageSha256, CancellationToken cancellationToken)
    {
        var staged = new StagedPackage(version, packageSha256, Path.Combine(_options.StagingRoot, StrictVersion.Format(version)));
        Discard(staged);
        var root = Path.GetFullPath(staged.Directory) + Path.DirectorySeparatorChar;
        try
        {
            using (var archive = ZipFile.OpenRead(zipPath))
            {
                foreach (var entry in archive.Entries)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/')));
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new UpdateSecurityException($"The package entry '{entry.FullName}' leaves the staging folder.");
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    if (entry.FullName.EndsWith('/') || entry.FullName.EndsWith('\\'))
                    {
                        continue;
                    }

                    entry.ExtractToFile(target, overwrite: false);
                }
            }

            // The markers are the updater's own record of what was verified, never the archive's.
            await File.WriteAllTextAsync(Path.Combine(root, ".keystone-version"), StrictVersion.Format(version), cancellationToken).ConfigureAwait(false);
            await File.WriteAllTextAsync(Path.Combine(root, ".keystone-package-sha256"), packageSha256.Hex, cancellationToken).ConfigureAwait(false);
            return staged;
        }
        catch
        {
            Discard(staged);
            throw;
        }
    }

    public void Discard(StagedPackage package)
    {
        if (Directory.Exists(package.Directory))
        {
            Directory.Delete(package.Directory, recursive: true);
        }
    }
}
