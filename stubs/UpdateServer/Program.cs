// Stand-in for the update server that Cyrorio.Updater (010) polls: it serves a release folder
// (manifest.json, its detached signature manifest.json.sig, packages/<version>.zip) over HTTP on
// 127.0.0.1, and publishes releases into that folder, signed with an ECDSA P-256 key as the
// updater's SignedManifestVerifier expects.
//   serve   <releaseDir> [port]
//   publish <releaseDir> <keyFile.pem> <version> <ring[,ring]> <packageDir|-> [--kill-switch] [--expires-in-days N]
// publish makes keyFile.pem if it does not exist and prints the public key for Updater:TrustedPublicKey.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.FileProviders;

namespace UpdateServer;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        if (args is ["serve", var root, ..])
        {
            await using var app = Start(root, $"http://127.0.0.1:{(args.Length > 2 ? args[2] : "5080")}");
            Console.WriteLine($"Serving {Path.GetFullPath(root)} on {string.Join(", ", app.Urls)}");
            await app.WaitForShutdownAsync();
            return 0;
        }

        if (args is ["publish", var releaseDir, var keyFile, var version, var rings, var packageDir, ..])
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            if (File.Exists(keyFile)) key.ImportFromPem(File.ReadAllText(keyFile));
            else File.WriteAllText(keyFile, key.ExportPkcs8PrivateKeyPem());
            var days = Array.IndexOf(args, "--expires-in-days") is var i and > 0 ? double.Parse(args[i + 1]) : 30;
            Publish(releaseDir, key, version, rings.Split(','), args.Contains("--kill-switch"), DateTimeOffset.UtcNow.AddDays(days),
                packageDir == "-" ? null : packageDir);
            Console.WriteLine($"Published {version}. Updater:TrustedPublicKey={Convert.ToBase64String(key.ExportSubjectPublicKeyInfo())}");
            return 0;
        }

        Console.Error.WriteLine("usage: serve <releaseDir> [port] | publish <releaseDir> <keyFile.pem> <version> <rings> <packageDir|-> [--kill-switch] [--expires-in-days N]");
        return 2;
    }

    /// <summary>Serves the release folder on the given 127.0.0.1 URL (port 0 picks a free one; see Urls).</summary>
    public static WebApplication Start(string releaseDir, string url)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(Path.GetFullPath(releaseDir)),
            ServeUnknownFileTypes = true,
        });
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>Zips the package folder (if any), writes the manifest naming its length and SHA-256, and signs it.</summary>
    public static void Publish(string releaseDir, ECDsa key, string version, string[] rings, bool killSwitch, DateTimeOffset expiresAt, string? packageDir)
    {
        Directory.CreateDirectory(Path.Combine(releaseDir, "packages"));
        object? package = null;
        if (packageDir is not null)
        {
            var zip = Path.Combine(releaseDir, "packages", version + ".zip");
            File.Delete(zip);
            ZipFile.CreateFromDirectory(packageDir, zip);
            var bytes = File.ReadAllBytes(zip);
            package = new { url = $"packages/{version}.zip", sha256 = Convert.ToHexStringLower(SHA256.HashData(bytes)), length = bytes.LongLength };
        }

        var manifest = JsonSerializer.SerializeToUtf8Bytes(new { version, rings, killSwitch, expiresAt, package });
        File.WriteAllBytes(Path.Combine(releaseDir, "manifest.json"), manifest);
        File.WriteAllBytes(Path.Combine(releaseDir, "manifest.json.sig"),
            key.SignData(manifest, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
    }
}
