using System;
using System.Security.Cryptography;
using System.Text;

namespace Requests.API.Application.Helpers
{
    public static class HashHelper
    {
        /// <summary>
        /// Keyed hash (HMAC-SHA256) of the id, as lower-case hex, so a link carries it instead of the raw id.
        /// </summary>
        public static string EncryptId(Guid id, string key)
        {
            return Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), id.ToByteArray())).ToLowerInvariant();
        }
    }
}
