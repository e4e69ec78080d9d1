/*
 * Encrypt and Decrypt share one static key, so data encrypted by any instance can be decrypted by
 * any other.
 */
using System.Security.Cryptography;
using System.Text;

namespace Dalroria.Core.Security.Cryptography
{
    /// <summary>
    /// Symmetric AES with the product's built-in key; the random IV leads the data.
    /// </summary>
    public class LegacyDalroriaCryptor : ICryptor
    {
        /// <summary>
        /// SHA-256 yields 32 bytes, so AES runs with a 256-bit key.
        /// </summary>
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(typeof(LegacyDalroriaCryptor).FullName));

        public byte[] Encrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            // A fresh IV on each call makes equal texts encrypt to different bytes.
            aes.GenerateIV();

            using var encryptor = aes.CreateEncryptor();
            var data = Encoding.UTF8.GetBytes(text ?? string.Empty);

            return aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray();
        }

        public string Decrypt(byte[] data)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            // The data must hold at least the 16 IV bytes; the bytes after them are the
            // ciphertext.
            aes.IV = data.Take(16).ToArray();

            using var decryptor = aes.CreateDecryptor();

            return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
        }
    }
}
