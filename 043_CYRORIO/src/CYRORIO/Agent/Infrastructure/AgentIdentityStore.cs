using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Infrastructure;

/// <summary>
/// Keeps the device key pair (device-key.bin, PKCS#8, DPAPI-protected on Windows) and the enrollment
/// answer (identity.json) in the data directory. Calls are serialized, since two hosted services use it.
/// </summary>
public sealed class AgentIdentityStore
{
    private readonly string _keyPath;
    private readonly string _identityPath;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public AgentIdentityStore(string dataDirectory)
    {
        Directory.CreateDirectory(dataDirectory);
        _keyPath = Path.Combine(dataDirectory, "device-key.bin");
        _identityPath = Path.Combine(dataDirectory, "identity.json");
    }

    public async Task<AgentIdentity?> LoadAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (!File.Exists(_identityPath) || !File.Exists(_keyPath)) return null;
            await using var stream = File.OpenRead(_identityPath);
            var saved = await JsonSerializer.DeserializeAsync<EnrollmentResponse>(stream, AgentSpoolEnvelope.JsonOptions, cancellationToken).ConfigureAwait(false);
            return saved is null ? null : ToIdentity(saved, (await LoadKeyAsync(cancellationToken).ConfigureAwait(false))!);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<string> GetOrCreatePublicKeyPemAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            using var key = await LoadKeyAsync(cancellationToken).ConfigureAwait(false) ?? await CreateKeyAsync(cancellationToken).ConfigureAwait(false);
            return key.ExportSubjectPublicKeyInfoPem();
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<AgentIdentity> SaveEnrollmentAsync(EnrollmentResponse response, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var key = await LoadKeyAsync(cancellationToken).ConfigureAwait(false)
                ?? throw new InvalidOperationException("The device key is missing; enrollment must create it first.");
            // Fails if the certificate was not issued for this device key.
            var identity = ToIdentity(response, key);
            await WriteAsync(_identityPath, JsonSerializer.SerializeToUtf8Bytes(response, AgentSpoolEnvelope.JsonOptions), cancellationToken).ConfigureAwait(false);
            return identity;
        }
        finally
        {
            _gate.Release();
        }
    }

    private static AgentIdentity ToIdentity(EnrollmentResponse response, ECDsa key)
    {
        using var certificate = X509Certificate2.CreateFromPem(response.DeviceCertificatePem);
        return new AgentIdentity(
            response.DeviceId,
            certificate.CopyWithPrivateKey(key),
            response.CertificateChainPem,
            response.AgentWebSocketUri,
            response.CertificateExpiresAt);
    }

    private async Task<ECDsa?> LoadKeyAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(_keyPath)) return null;
        var stored = await File.ReadAllBytesAsync(_keyPath, cancellationToken).ConfigureAwait(false);
        var key = ECDsa.Create();
        key.ImportPkcs8PrivateKey(
            OperatingSystem.IsWindows() ? ProtectedData.Unprotect(stored, null, DataProtectionScope.LocalMachine) : stored,
            out _);
        return key;
    }

    private async Task<ECDsa> CreateKeyAsync(CancellationToken cancellationToken)
    {
        var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var pkcs8 = key.ExportPkcs8PrivateKey();
        await WriteAsync(
            _keyPath,
            OperatingSystem.IsWindows() ? ProtectedData.Protect(pkcs8, null, DataProtectionScope.LocalMachine) : pkcs8,
            cancellationToken).ConfigureAwait(false);
        return key;
    }

    private static async Task WriteAsync(string path, byte[] content, CancellationToken cancellationToken)
    {
        var temporaryPath = path + ".tmp";
        await File.WriteAllBytesAsync(temporaryPath, content, cancellationToken).ConfigureAwait(false);
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(temporaryPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        File.Move(temporaryPath, path, overwrite: true);
    }
}
