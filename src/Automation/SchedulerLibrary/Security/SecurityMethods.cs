using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Automation.SchedulerLibrary.Security
{
    /// <summary>
    /// Encrypts the task users' passwords for the users file: AES with a key and IV derived from
    /// a key name, written as Base64 text.
    /// </summary>
    public class SecurityMethods
    {
        private static readonly byte[] KeySalt = Encoding.ASCII.GetBytes("Automation.SchedulerLibrary");

        /// <summary>
        /// Null or empty text gives an empty string.
        /// </summary>
        public string EncryptString(string text, string keyName)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            using (Aes aes = CreateAes(keyName))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Null or empty text gives an empty string. Text encrypted under another key name throws.
        /// </summary>
        public string DecryptString(string text, string keyName)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            using (Aes aes = CreateAes(keyName))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes CreateAes(string keyName)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(keyName, KeySalt, 1000))
            {
                aes.Key = keyBytes.GetBytes(32);
                aes.IV = keyBytes.GetBytes(16);
            }
            return aes;
        }
    }
}
