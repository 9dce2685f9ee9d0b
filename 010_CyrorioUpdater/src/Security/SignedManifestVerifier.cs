using System.Security.Cryptography;
using System.Text.Json;
using Cyrorio.Updater.Configuration;
using Cyrorio.Updater.Infrastructure;

namespace Cyrorio.Updater.Security;

/// <summary>
/// The manifest as signed: <c>{"version","rings","killSwitch","expiresAt","package":{"url","sha256","length"}}</c>.
/// A kill switch may come without a package.
/// </summary>
public sealed record UpdateManifest(string Version, IReadOnlyList<string> Rings, bool KillSwitch, DateTimeOffset ExpiresAt, UpdatePackage? Package);

/// <summary>The package URL may be relative to the manifest URL.</summary>
public sealed record UpdatePackage(string Url, string Sha256, long Length);

public sealed record VerifiedUpdateManifest(UpdateManifest Manifest, Version Version, Sha256Value? PackageSha256)
{
    public UpdatePackage? Package => Manifest.Package;
}

/// <summary>
/// Checks the detached ECDSA P-256 / SHA-256 signature (DER, as openssl writes it) over the exact
/// manifest bytes with the one trusted key, then the manifest's expiry and fields.
/// </summary>
public sealed class SignedManifestVerifier
{
    public VerifiedUpdateManifest Verify(byte[] manifest, byte[] signature, UpdaterOptions options, DateTimeOffset now)
    {
        using (var key = ECDsa.Create())
        {
            try
            {
                key.ImportSubjectPublicKeyInfo(Convert.FromBase64String(options.TrustedPublicKey), out _);
            }
            catch (Exception exception) when (exception is FormatException or CryptographicException)
            {
                throw new UpdateSecurityException("The trusted update public key is not configured correctly.");
            }

            if (!key.VerifyData(manifest, signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence))
            {
                throw new UpdateSecurityException("The update manifest signature is not valid.");
            }
        }

        UpdateManifest? parsed;
        try
        {
            parsed = JsonSerializer.Deserialize<UpdateManifest>(manifest, JsonSerializerOptions.Web);
        }
        catch (JsonException)
        {
            parsed = null;
        }

        if (parsed?.Rings is null || !StrictVersion.TryParse(parsed.Version, out var version))
        {
            throw new UpdateSecurityException("The signed update manifest is malformed.");
        }

        if (parsed.ExpiresAt <= now)
        {
            throw new UpdateSecurityException($"The signed update manifest expired at {parsed.ExpiresAt:O}.");
        }

        Sha256Value? hash = null;
        if (parsed.Package is { } package &&
            (string.IsNullOrEmpty(package.Url) || package.Length <= 0 || !Sha256Value.TryParse(package.Sha256, out hash)))
        {
            throw new UpdateSecurityException("The signed update manifest names an invalid package.");
        }

        if (parsed.Package is null && !parsed.KillSwitch)
        {
            throw new UpdateSecurityException("The signed update manifest names no package.");
        }

        return new VerifiedUpdateManifest(parsed, version, hash);
    }
}

public sealed record Sha256Value
{
    private Sha256Value(string hex) => Hex = hex;

    /// <summary>64 lower-case hex digits.</summary>
    public string Hex { get; }

    public static Sha256Value Parse(string value) =>
        TryParse(value, out var parsed) ? parsed : throw new UpdateSecurityException("The SHA-256 value is invalid.");

    public static bool TryParse(string? value, out Sha256Value result)
    {
        result = null!;
        if (value is not { Length: 64 } || !value.All(char.IsAsciiHexDigit))
        {
            return false;
        }

        result = new Sha256Value(value.ToLowerInvariant());
        return true;
    }

    public override string ToString() => Hex;
}

public sealed class UpdateSecurityException(string message) : Exception(message);
