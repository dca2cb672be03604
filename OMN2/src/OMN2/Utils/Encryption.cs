/*
 * Encrypts and decrypts strings through Crypto with one fixed password, so anything stored with
 * Encrypt can be read back only while encryptionPassword stays unchanged.
 */
using OMN2.Services;
using System.Security.Cryptography;
using System.Text;

namespace OMN2.Utils
{
    /// <summary>
    /// Provide simple encryption of the provided text.
    /// </summary>
	public static class Encryption
	{
		private static byte[] entropy =  
			System.Text.Encoding.Unicode.GetBytes("ENCRYPTION_ENTROPY_PLACEHOLDER");

		private static string encryptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";

		public static string Encrypt(string value)
		{
			return Crypto.Encrypt (value, encryptionPassword);
		}

		public static string Decrypt(string value)
		{
			return Crypto.Decrypt (value, encryptionPassword);
		}

	}
}
