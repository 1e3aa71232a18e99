/*
 * Wraps a message in an encrypt-then-MAC envelope and unwraps it again. The string methods convert
 * between Base64 and UTF-8 and call the byte-array password methods. Those methods create or read
 * two salts, derive one key from each, and then call SimpleEncrypt or SimpleDecrypt with the salts
 * added after the caller's payload. SimpleEncrypt and SimpleDecrypt do the actual work with
 * 32-byte keys, and decryption checks the tag before it touches the ciphertext. No state is kept
 * between calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NormeTix.Services
{
    /// <summary>
    /// AES-256-CBC then HMAC-SHA256. A message is laid out as
    /// nonSecretPayload | IV (16) | ciphertext | tag (32), where the tag covers everything before
    /// it. With a password, the payload is followed by two 16-byte salts, and the encryption and
    /// authentication keys are each derived from the password and one salt with PBKDF2-SHA256 over
    /// 10,000 iterations. Strings travel as Base64 of UTF-8 text. A message that fails the tag check
    /// decrypts to null.
    /// </summary>
    public class EncryptionService : IEncryptionService
    {
        /// <summary>
        /// CheckKey requires this length for both keys, and it is also the PBKDF2 output length, so
        /// derived keys always pass that check.
        /// </summary>
        private const int KeyBytes = 32;
        private const int SaltBytes = 16;
        /// <summary>
        /// This is the IV length. SimpleDecrypt's minimum length also counts one ciphertext block,
        /// because CBC with padding always produces at least one block.
        /// </summary>
        private const int BlockBytes = 16;
        /// <summary>
        /// This matches the HMAC-SHA256 output size, and SimpleDecrypt reads the tag as the last 32
        /// bytes of the message.
        /// </summary>
        private const int TagBytes = 32;
        private const int Iterations = 10000;

        public string SimpleEncryptWithPassword(string secretMessage, string password, byte[] nonSecretPayload = null)
        {
            // Only null or empty text is rejected here, so whitespace-only text is still
            // encrypted. The password is checked by the byte-array overload.
            if (string.IsNullOrEmpty(secretMessage))
                throw new ArgumentException("Secret message required", nameof(secretMessage));

            var cipherText = SimpleEncryptWithPassword(Encoding.UTF8.GetBytes(secretMessage), password, nonSecretPayload);
            return Convert.ToBase64String(cipherText);
        }

        public string SimpleDecryptWithPassword(string encryptedMessage, string password, int nonSecretPayloadLength = 0)
        {
            // Text that is not valid Base64 makes Convert.FromBase64String throw a FormatException
            // instead of returning null.
            if (string.IsNullOrWhiteSpace(encryptedMessage))
                throw new ArgumentException("Encrypted message required", nameof(encryptedMessage));

            var plainText = SimpleDecryptWithPassword(Convert.FromBase64String(encryptedMessage), password, nonSecretPayloadLength);
            // A null from a failed tag check is passed through as null instead of being turned
            // into a string.
            return plainText == null ? null : Encoding.UTF8.GetString(plainText);
        }

        public byte[] SimpleEncrypt(byte[] secretMessage, byte[] cryptKey, byte[] authKey, byte[] nonSecretPayload = null)
        {
            CheckKey(cryptKey, nameof(cryptKey));
            CheckKey(authKey, nameof(authKey));
            if (secretMessage == null || secretMessage.Length == 0)
                throw new ArgumentException("Secret message required", nameof(secretMessage));

            // A null payload becomes empty, so the output then starts directly with the IV.
            nonSecretPayload = nonSecretPayload ?? new byte[0];

            using (var aes = Aes.Create())
            using (var stream = new MemoryStream())
            {
                aes.Key = cryptKey;
                // A fresh random IV on every call means encrypting the same message twice gives
                // different output.
                aes.GenerateIV();

                stream.Write(nonSecretPayload, 0, nonSecretPayload.Length);
                stream.Write(aes.IV, 0, aes.IV.Length);
                // EncryptCbc pads with PKCS7 by default. For example, a 20-byte message becomes 32
                // bytes of ciphertext and a 16-byte message becomes 32.
                var cipherText = aes.EncryptCbc(secretMessage, aes.IV);
                stream.Write(cipherText, 0, cipherText.Length);

                // The tag is computed over the bytes written so far (payload, IV and ciphertext),
                // so it must be taken before the tag itself is written. The payload is
                // authenticated but not encrypted.
                var tag = HMACSHA256.HashData(authKey, stream.ToArray());
                stream.Write(tag, 0, tag.Length);
                return stream.ToArray();
            }
        }

        public byte[] SimpleDecrypt(byte[] encryptedMessage, byte[] cryptKey, byte[] authKey, int nonSecretPayloadLength = 0)
        {
            CheckKey(cryptKey, nameof(cryptKey));
            CheckKey(authKey, nameof(authKey));
            // For example, with no payload the shortest accepted input is 0 + 16 + 16 + 32 = 64
            // bytes: IV, one block and the tag. Shorter or null input returns null instead of
            // throwing.
            if (encryptedMessage == null || encryptedMessage.Length < nonSecretPayloadLength + BlockBytes * 2 + TagBytes)
                return null;

            var signedLength = encryptedMessage.Length - TagBytes;
            // The tag is checked before any decryption, so a message whose bytes were changed
            // never reaches DecryptCbc.
            var expectedTag = HMACSHA256.HashData(authKey, new ReadOnlySpan<byte>(encryptedMessage, 0, signedLength));
            // FixedTimeEquals takes the same time wherever the two tags differ.
            if (!CryptographicOperations.FixedTimeEquals(expectedTag, new ReadOnlySpan<byte>(encryptedMessage, signedLength, TagBytes)))
                return null;

            using (var aes = Aes.Create())
            {
                aes.Key = cryptKey;
                var iv = new ReadOnlySpan<byte>(encryptedMessage, nonSecretPayloadLength, BlockBytes);
                // The ciphertext runs from just after the IV up to the start of the tag. Bad
                // padding after a valid tag makes DecryptCbc throw instead of returning null.
                var cipherStart = nonSecretPayloadLength + BlockBytes;
                return aes.DecryptCbc(new ReadOnlySpan<byte>(encryptedMessage, cipherStart, signedLength - cipherStart), iv);
            }
        }

        public byte[] SimpleEncryptWithPassword(byte[] secretMessage, string password, byte[] nonSecretPayload = null)
        {
            CheckPassword(password);
            nonSecretPayload = nonSecretPayload ?? new byte[0];

            // Two separate salts give separate encryption and authentication keys from one
            // password.
            var cryptSalt = RandomNumberGenerator.GetBytes(SaltBytes);
            var authSalt = RandomNumberGenerator.GetBytes(SaltBytes);

            // The salts follow the caller's payload, so the tag covers them too. For example, a
            // 4-byte payload gives a 36-byte payload with the salts at offsets 4 and 20.
            var payload = new byte[nonSecretPayload.Length + SaltBytes * 2];
            Buffer.BlockCopy(nonSecretPayload, 0, payload, 0, nonSecretPayload.Length);
            Buffer.BlockCopy(cryptSalt, 0, payload, nonSecretPayload.Length, SaltBytes);
            Buffer.BlockCopy(authSalt, 0, payload, nonSecretPayload.Length + SaltBytes, SaltBytes);

            // Each DeriveKey call runs the full PBKDF2 iterations, so one encryption derives a key
            // twice.
            return SimpleEncrypt(secretMessage, DeriveKey(password, cryptSalt), DeriveKey(password, authSalt), payload);
        }

        public byte[] SimpleDecryptWithPassword(byte[] encryptedMessage, string password, int nonSecretPayloadLength = 0)
        {
            CheckPassword(password);
            // This check covers only the salt area. SimpleDecrypt then applies the full minimum
            // length, with the salts counted as part of the payload.
            if (encryptedMessage == null || encryptedMessage.Length < nonSecretPayloadLength + SaltBytes * 2)
                return null;

            var cryptSalt = new byte[SaltBytes];
            var authSalt = new byte[SaltBytes];
            Buffer.BlockCopy(encryptedMessage, nonSecretPayloadLength, cryptSalt, 0, SaltBytes);
            Buffer.BlockCopy(encryptedMessage, nonSecretPayloadLength + SaltBytes, authSalt, 0, SaltBytes);

            // The payload length grows by 32 so that SimpleDecrypt finds the IV after the salts.
            // The caller must pass the same payload length that was used when encrypting.
            return SimpleDecrypt(encryptedMessage, DeriveKey(password, cryptSalt), DeriveKey(password, authSalt),
                nonSecretPayloadLength + SaltBytes * 2);
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, KeyBytes);
        }

        private static void CheckKey(byte[] key, string name)
        {
            // Any length other than 32 bytes throws, so 128-bit or 192-bit keys are not accepted.
            if (key == null || key.Length != KeyBytes)
                throw new ArgumentException($"Key needs to be {KeyBytes * 8} bit", name);
        }

        private static void CheckPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                throw new ArgumentException("Password required", nameof(password));
        }
    }
}
