using System;
using System.Security.Cryptography;
using System.Text;

namespace Requests.Infrastructure.Encryption
{
    /// <summary>
    /// AES with a key derived (SHA-256) from the configured key string; the stored form is
    /// Base64 of a random IV followed by the ciphertext.
    /// </summary>
    public class AesEncryptor : IEncryptor
    {
        private readonly byte[] _key;

        public AesEncryptor(string key)
        {
            _key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? throw new ArgumentNullException(nameof(key))));
        }

        public string Encrypt(string plaintext)
        {
            if (plaintext == null)
            {
                return null;
            }

            using var aes = Aes.Create();
            aes.Key = _key;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plaintext), aes.IV);
            var stored = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(stored, 0);
            cipher.CopyTo(stored, aes.IV.Length);
            return Convert.ToBase64String(stored);
        }

        /// <summary>
        /// Text that is not this encryptor's output (plain values, null) comes back unchanged.
        /// </summary>
        public string Decrypt(string encryptedText)
        {
            var bytes = new byte[((encryptedText?.Length ?? 0) * 3) / 4];
            if (!Convert.TryFromBase64String(encryptedText ?? string.Empty, bytes, out var length) || length < 32 || length % 16 != 0)
            {
                return encryptedText;
            }

            try
            {
                using var aes = Aes.Create();
                aes.Key = _key;
                var plain = aes.DecryptCbc(bytes.AsSpan(16, length - 16), bytes.AsSpan(0, 16));
                return new UTF8Encoding(false, true).GetString(plain);
            }
            catch (Exception e) when (e is CryptographicException || e is ArgumentException)
            {
                return encryptedText;
            }
        }
    }
}
