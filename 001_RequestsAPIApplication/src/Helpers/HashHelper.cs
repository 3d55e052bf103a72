using System;
using Requests.Infrastructure.Encryption;

namespace Requests.API.Application.Helpers
{
    public static class HashHelper
    {
        /// <summary>
        /// The id encrypted with the key, escaped for a link, so the link carries it instead of the raw id.
        /// </summary>
        public static string EncryptId(Guid id, string key)
        {
            return Uri.EscapeDataString(new AesEncryptor(key).Encrypt(id.ToString()));
        }
    }
}
