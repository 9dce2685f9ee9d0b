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

    /// <summary>Text encryption with a shared key and an optional salt (the HID): Base64 of IV + ciphertext.</summary>
    public static class CryptoHelper
    {
        public static string SimpleEncrypt(string text, string key, string salt = null, CryptoAlgorithm algorithm = CryptoAlgorithm.AES)
        {
            using var cipher = Create(key, salt, algorithm);
            if (algorithm != CryptoAlgorithm.Custom)
                cipher.GenerateIV();
            var data = cipher.EncryptCbc(Encoding.UTF8.GetBytes(text), cipher.IV);
            return Convert.ToBase64String(cipher.IV.Concat(data).ToArray());
        }

        public static string SimpleDecrypt(string text, string key, string salt = null, CryptoAlgorithm algorithm = CryptoAlgorithm.AES)
        {
            using var cipher = Create(key, salt, algorithm);
            var bytes = Convert.FromBase64String(text);
            var ivLength = cipher.BlockSize / 8;
            return Encoding.UTF8.GetString(cipher.DecryptCbc(bytes.AsSpan(ivLength), bytes.AsSpan(0, ivLength)));
        }

        /// <summary>AES-256 (AES, Custom with a fixed IV so equal texts give equal output) or Triple DES (SSL); key from PBKDF2 of key and salt.</summary>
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
