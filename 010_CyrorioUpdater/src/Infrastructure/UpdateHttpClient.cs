using System.Security.Cryptography;
using Microsoft.Extensions.Options;
using Cyrorio.Updater.Configuration;
using Cyrorio.Updater.Security;

namespace Cyrorio.Updater.Infrastructure;

public sealed record FetchedManifest(byte[] Manifest, byte[] Signature);

/// <summary>A downloaded archive whose length and SHA-256 match the manifest; the caller deletes it.</summary>
public sealed record DownloadedPackage(string Path);

public sealed class UpdateHttpClient(IOptions<UpdaterOptions> options)
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(10) };
    private readonly UpdaterOptions _options = options.Value;

    public async Task<FetchedManifest> FetchManifestAsync(CancellationToken cancellationToken)
    {
        var manifest = await Http.GetByteArrayAsync(_options.ManifestUrl, cancellationToken).ConfigureAwait(false);
        var signature = await Http.GetByteArrayAsync(_options.ManifestUrl + ".sig", cancellationToken).ConfigureAwait(false);
        return new FetchedManifest(manifest, signature);
    }

    public async Task<DownloadedPackage> DownloadPackageAsync(VerifiedUpdateManifest manifest, CancellationToken cancellationToken)
    {
        var package = manifest.Package ?? throw new UpdateSecurityException("The manifest names no package.");
        var uri = new Uri(new Uri(_options.ManifestUrl), package.Url);
        Directory.CreateDirectory(_options.ResolvedDataDirectory);
        var path = Path.Combine(_options.ResolvedDataDirectory, $"download-{Guid.NewGuid():N}.zip");
        try
        {
            using var response = await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            await using (var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
            await using (var target = File.Create(path))
            {
                await source.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
            }

            string hash;
            long length;
            await using (var written = File.OpenRead(path))
            {
                hash = Convert.ToHexStringLower(await SHA256.HashDataAsync(written, cancellationToken).ConfigureAwait(false));
                length = written.Length;
            }

            if (length != package.Length || hash != manifest.PackageSha256?.Hex)
            {
                throw new UpdateSecurityException("The downloaded package does not match the length and SHA-256 in the signed manifest.");
            }

            return new DownloadedPackage(path);
        }
        catch
        {
            AtomicFile.TryDeleteFile(path);
            throw;
        }
    }
}
