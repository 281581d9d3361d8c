using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ValnoDor.ApplicationLogic
{
    /// <summary>
    /// AES-256 keyed by the SHA-256 of the key text. Encrypted bytes are the random IV, the cipher
    /// text and the 22-byte signature that CheckSignature expects at the end of a file. Strings
    /// are encrypted as UTF-8 and returned as Base64.
    /// </summary>
    public static class EncryptionService
    {
        private static readonly byte[] Signature = Encoding.ASCII.GetBytes("ENCRYPTED-CAPTURE-FILE");

        public static string Encrypt(string input, string key)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(input), key));
        }

        public static string Decrypt(string input, string key)
        {
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(input), key));
        }

        public static byte[] Encrypt(byte[] input, string key)
        {
            using (var aes = CreateAes(key))
            using (var encryptor = aes.CreateEncryptor())
            {
                return aes.IV.Concat(encryptor.TransformFinalBlock(input, 0, input.Length)).Concat(Signature).ToArray();
            }
        }

        /// <summary>
        /// The trailing signature is skipped, not checked; a wrong key throws CryptographicException.
        /// </summary>
        public static byte[] Decrypt(byte[] input, string key)
        {
            using (var aes = CreateAes(key))
            {
                aes.IV = input.Take(aes.BlockSize / 8).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(input, aes.IV.Length, input.Length - aes.IV.Length - Signature.Length);
                }
            }
        }

        public static bool CheckSignature(byte[] lastBytes)
        {
            return lastBytes.SequenceEqual(Signature);
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
    }
}
