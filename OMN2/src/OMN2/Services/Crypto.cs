/*
 * Password-based AES encryption of short strings (the settings file's protected fields).
 * Output: base64 of salt (16 bytes), IV (16 bytes) and the cipher text. The settings decrypt a
 * field on every read, so a text once decrypted is kept: the key derivation is slow by design.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace OMN2.Services
{
    public static class Crypto
    {
        private const int SaltSize = 16;
        private static readonly ConcurrentDictionary<(string, string), string> _decrypted = new ConcurrentDictionary<(string, string), string>();

        public static string Encrypt(string value, string password)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            var salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            using (var aes = CreateAes(password, salt))
            using (var output = new MemoryStream())
            {
                aes.GenerateIV();
                output.Write(salt, 0, salt.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(value);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string value, string password)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return _decrypted.GetOrAdd((value, password), key => DecryptOnce(value, password));
        }

        private static string DecryptOnce(string value, string password)
        {
            var data = Convert.FromBase64String(value);
            var salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);
            using (var aes = CreateAes(password, salt))
            {
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;
                var start = SaltSize + iv.Length;
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, start, data.Length - start));
            }
        }

        private static Aes CreateAes(string password, byte[] salt)
        {
            var aes = Aes.Create();
            using (var key = new Rfc2898DeriveBytes(password, salt, 10000))
                aes.Key = key.GetBytes(32);
            return aes;
        }
    }
}
