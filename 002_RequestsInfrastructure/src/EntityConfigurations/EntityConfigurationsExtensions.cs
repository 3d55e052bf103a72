/*
 * Adds Encrypt helpers for EF Core property builders: a value conversion runs IEncryptor.Encrypt
 * when saving and Decrypt when loading.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Encryption;
using System.Linq.Expressions;

namespace Requests.Infrastructure.EntityConfigurations
{
    public static class EntityConfigurationsExtensions
    {
        public static PropertyBuilder<string> Encrypt(this PropertyBuilder<string> prop, IEncryptor encryptor) =>
            prop.HasConversion(x => encryptor.Encrypt(x), x => encryptor.Decrypt(x));

        /// <summary>
        /// Other types go through text: ToString() is encrypted, and on read Convert.ChangeType
        /// parses the decrypted string, so an int 42 is stored as encrypted "42" and read back as
        /// 42.
        /// </summary>
        public static PropertyBuilder<T> Encrypt<T>(this PropertyBuilder<T> prop, IEncryptor encryptor) where T : new()
        {
            Expression<System.Func<T, string>> toProvider =
                        x => encryptor.Encrypt(x.ToString());

            Expression<System.Func<string, T>> fromProvider =
                        x => encryptor.Decrypt(x).ChangeType<T>();

            return prop.HasConversion(toProvider, fromProvider);
        }

        private static T ChangeType<T>(this object obj) =>
            (T)System.Convert.ChangeType(obj, typeof(T));
    }
}
