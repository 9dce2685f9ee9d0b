/*
 * Declares an asynchronous contract for RSA key work: a recovery public key that can be created,
 * read and deleted, a Msp public key that is only read (no create or delete is declared for it),
 * and Msp encryption and decryption of strings. The plain getters take an accessToken, while the
 * Web getters, create, delete, encrypt and decrypt take a providerAccessToken.
 */
using SELLARIO.Settings.Models.Rsa;
using System.Threading;
using System.Threading.Tasks;

namespace SELLARIO.Settings.Client
{
    public interface IBprsClient
    {
        /// <summary>
        /// Returns the base type RsaParametersJsonBase, not the RsaParametersJson the plain getters
        /// return.
        /// </summary>
        Task<RsaParametersJsonBase> CreateRecoveryPublicKeyAsync(string pulicKey, string providerAccessToken, CancellationToken cancellationToken = default);
        Task DeleteRecoveryPublicKeyAsync(string providerAccessToken, CancellationToken cancellationToken = default);
        Task<RsaParametersJson> GetMspPublicKeyAsync(string accessToken, CancellationToken cancellationToken = default);
        Task<RsaParametersJson> GetRecoveryPublicKeyAsync(string accessToken, CancellationToken cancellationToken = default);
        Task<RsaWebParametersJson> GetWebMspPublicKeyAsync(string providerAccessToken, CancellationToken cancellationToken = default);
        Task<RsaWebParametersJson> GetWebRecoveryPublicKeyAsync(string providerAccessToken, CancellationToken cancellationToken = default);
        Task<string> MspDecryptAsync(string encodedData, string providerAccessToken, CancellationToken cancellationToken = default);
        Task<string> MspEncryptAsync(string data, string providerAccessToken, CancellationToken cancellationToken = default);
    }
}
