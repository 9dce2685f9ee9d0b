/*
 * Limits a handler's TLS server validation to one configured root CA certificate, when one is
 * given. The certificate text is size-checked and parsed as PEM or as Base64 DER. It is accepted
 * only if it is self-issued and marked as a CA in its basic constraints. The handler's chain
 * policy then trusts only that root, with no certificate downloads and no revocation checks.
 */
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace Cyrorio.Security;

internal static class PrivateServerTrust
{
    internal static void Configure(SocketsHttpHandler handler, string? rootCertificate)
    {
        // A null or empty value returns early and leaves the handler's default trust settings
        // unchanged.
        if (string.IsNullOrEmpty(rootCertificate))
        {
            return;
        }

        // The length is capped before decoding to bound the decoding work.
        if (rootCertificate.Length > 16 * 1024)
        {
            throw new InvalidOperationException("The Lanlevan server trust certificate is too large.");
        }

        // AgentOptions.ServerTlsRoot is documented as PEM; bare Base64 DER is read too.
        var certificate = rootCertificate.Contains("-----BEGIN", StringComparison.Ordinal)
            ? X509Certificate2.CreateFromPem(rootCertificate)
            : X509CertificateLoader.LoadCertificate(Convert.FromBase64String(rootCertificate));
        // Self-issued is judged only by byte-equal raw subject and issuer names; the certificate's
        // signature is not checked here.
        var selfIssued = certificate.SubjectName.RawData.AsSpan()
            .SequenceEqual(certificate.IssuerName.RawData);
        var isCertificateAuthority = certificate.Extensions
            .OfType<X509BasicConstraintsExtension>()
            .Any(static extension => extension.CertificateAuthority);
        if (!selfIssued || !isCertificateAuthority)
        {
            certificate.Dispose();
            throw new InvalidOperationException("Lanlevan server trust requires a root CA certificate.");
        }

        handler.SslOptions.CertificateChainPolicy = new X509ChainPolicy
        {
            TrustMode = X509ChainTrustMode.CustomRootTrust,
            CustomTrustStore = { certificate },
            DisableCertificateDownloads = true,
            RevocationMode = X509RevocationMode.NoCheck
        };
    }
}
