namespace Requests.Infrastructure.Encryption
{
    /// <summary>
    /// Turns text to and from a stored string form; Decrypt expects output of Encrypt.
    /// </summary>
    public interface IEncryptor
    {
        /// <summary>
        /// Encrypt some plaintext
        /// </summary>
        string Encrypt(string plaintext);
        /// <summary>
        /// Decrypt some cipher text
        /// </summary>
        string Decrypt(string encryptedText);
    }
}
