/*
 * Reads the Authenticode signer certificate from an assembly's file, on Windows only. Elsewhere
 * the result is null. A failed read also yields null and logs a warning.
 */
using Microsoft.Extensions.Logging;
using CYRORIO.Utils.Helpers;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace CYRORIO.Plugin.Manager.Helpers
{
    public static class CertificateHelper
    {

        public static X509Certificate2 GetCertificate(Assembly assembly, ILogger logger)
        {
            X509Certificate2 cert = null;
            if (OperatingSystem.IsWindows())
            {
                string certPath = assembly.Location;
                try
                {
                    // Any exception, such as one for an unsigned file, is caught so the caller
                    // gets null rather than a throw.
                    cert = new X509Certificate2(X509Certificate.
                        CreateFromSignedFile(certPath));
                }
                catch (Exception ex)
                {
                    logger.Warning(ex, $"Can't load certificate from file {certPath}");
                }
            }

            return cert;
        }
    }
}
