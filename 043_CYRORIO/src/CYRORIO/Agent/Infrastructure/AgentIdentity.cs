using System.Security.Cryptography.X509Certificates;

namespace Cyrorio.Agent.Infrastructure;

/// <summary>
/// The enrolled device: its id and the server-issued certificate bound to the device key.
/// </summary>
public sealed class AgentIdentity(
    Guid deviceId,
    X509Certificate2 clientCertificate,
    string certificateChainPem,
    Uri agentWebSocketUri,
    DateTimeOffset certificateExpiresAt)
{
    public Guid DeviceId { get; } = deviceId;
    public X509Certificate2 ClientCertificate { get; } = clientCertificate;
    public string CertificateChainPem { get; } = certificateChainPem;
    public Uri AgentWebSocketUri { get; } = agentWebSocketUri;
    public DateTimeOffset CertificateExpiresAt { get; } = certificateExpiresAt;
}
