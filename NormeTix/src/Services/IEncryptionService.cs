/*
 * Symmetric encryption helpers for strings and bytes, keyed either by a password or by separate
 * encryption and authentication keys. Encryption accepts an optional nonSecretPayload, while
 * decryption takes only that payload's length, which defaults to zero.
 */
namespace NormeTix.Services
{
    public interface IEncryptionService
    {
        string SimpleEncryptWithPassword(string secretMessage, string password, byte[] nonSecretPayload = null);
        string SimpleDecryptWithPassword(string encryptedMessage, string password,
            int nonSecretPayloadLength = 0);
        byte[] SimpleEncrypt(byte[] secretMessage, byte[] cryptKey, byte[] authKey, byte[] nonSecretPayload = null);
        byte[] SimpleDecrypt(byte[] encryptedMessage, byte[] cryptKey, byte[] authKey,
            int nonSecretPayloadLength = 0);
        byte[] SimpleEncryptWithPassword(byte[] secretMessage, string password, byte[] nonSecretPayload = null);
        byte[] SimpleDecryptWithPassword(byte[] encryptedMessage, string password,
            int nonSecretPayloadLength = 0);
    }
}
