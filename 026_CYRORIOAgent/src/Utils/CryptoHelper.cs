using System.Security.Cryptography;
using System.Text;

namespace CYRORIO.Utils
{
    /// <summary>Two names of one value: callers spell it both ways.</summary>
    public enum CryptoAlgorithm
    {
        AES,
        Aes = AES,
        SSL,
        Custom,
    }

    /// <summary>Text encryption with a shared key and an optional salt (the HID): Base64 of the ciphertext; equal texts give equal
    /// output, so stored keys can be looked up by their encrypted form.</summary>
    public static class CryptoHelper
    {
        public static string SimpleEncrypt(string text, string key, string salt = null, CryptoAlgorithm algorithm = CryptoAlgorithm.AES)
        {
            using var cipher = Create(key, salt, algorithm);
            return Convert.ToBase64String(cipher.EncryptCbc(Encoding.UTF8.GetBytes(text), cipher.IV));
        }

        public static string SimpleDecrypt(string text, string key, string salt = null, CryptoAlgorithm algorithm = CryptoAlgorithm.AES)
        {
            using var cipher = Create(key, salt, algorithm);
            return Encoding.UTF8.GetString(cipher.DecryptCbc(Convert.FromBase64String(text), cipher.IV));
        }

        /// <summary>AES-256 (AES, Custom) or Triple DES (SSL); key and IV from PBKDF2 of key and salt.</summary>
        private static SymmetricAlgorithm Create(string key, string salt, CryptoAlgorithm algorithm)
        {
            SymmetricAlgorithm cipher = algorithm == CryptoAlgorithm.SSL ? TripleDES.Create() : System.Security.Cryptography.Aes.Create();
            var material = Rfc2898DeriveBytes.Pbkdf2(key, Encoding.UTF8.GetBytes("cyrorio" + salt), 1000, HashAlgorithmName.SHA256, cipher.KeySize / 8 + cipher.BlockSize / 8);
            cipher.Key = material[..(cipher.KeySize / 8)];
            cipher.IV = material[(cipher.KeySize / 8)..];
            return cipher;
        }
    }
}
